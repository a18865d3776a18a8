namespace Common.Frame.Enums.EventBus;

/// <summary>
/// 事件总线传输提供者
/// </summary>
public enum TransportProvider
{
    Memory
}
