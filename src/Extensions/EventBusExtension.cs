using Common.Frame.Enums.EventBus;
using Common.Frame.Options;
using DotNetCore.CAP;
using Microsoft.Extensions.DependencyInjection;

namespace Common.Frame.Extensions;

/// <summary>
/// 事件总线配置
/// </summary>
public static class EventBusExtension
{
    /// <summary>
    /// Applies the storage and transport providers of the option to CAP; a value outside the enums
    /// throws.
    /// </summary>
    public static CapOptions InitConfig(this CapOptions capOptions, EventBusOption option)
    {
        if (option.StorageProvider == StorageProvider.PostgreSql)
        {
            capOptions.UsePostgreSql(option.StorageConnectionString);
        }
        else
        {
            throw new ArgumentOutOfRangeException("StorageProvider", Enum.GetName(option.StorageProvider));
        }

        if (option.TransportProvider == TransportProvider.Memory)
        {
            capOptions.UseInMemoryMessageQueue();
        }
        else
        {
            throw new ArgumentOutOfRangeException("TransportProvider", Enum.GetName(option.TransportProvider));
        }

        return capOptions;
    }
}
