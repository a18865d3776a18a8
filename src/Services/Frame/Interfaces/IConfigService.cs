/*
 * Adds key-based lookups to the ConfigDto members: a fetch that may return null, and an existence
 * check, each sync and async.
 */
using Common.Frame.Dtos.Frame;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Frame.Interfaces;

/// <summary>
/// 配置服务
/// </summary>
public interface IConfigService : IAuditService<ConfigDto>
{
    ConfigDto? FirstOrDefaultByKey(string key);
    Task<ConfigDto?> FirstOrDefaultByKeyAsync(string key);
    bool AnyKey(string key);
    Task<bool> AnyKeyAsync(string key);
}
