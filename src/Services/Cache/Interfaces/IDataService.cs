/*
 * Declares generic, cache-key-based reads over any BaseDto/BaseEntity pair, beside the
 * IAuditService<AuditDto> members. It also declares config reads that return either a whole object
 * or one value by key. Every read comes in sync and async form.
 */
using System.Linq.Expressions;
using Common.Service.Dtos;
using Common.Service.Entities;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Cache.Interfaces;

/// <summary>
/// 数据缓存操作服务
/// </summary>
public interface IDataService : IAuditService<AuditDto>
{
    /// <summary>
    /// Entity appears in no parameter, so callers must give both type arguments. The filter is
    /// written against the Dto type, not the entity.
    /// </summary>
    List<Dto> GetToList<Dto, Entity>(string cacheKey, Expression<Func<Dto, bool>> whereExpressionDto) where Dto : BaseDto where Entity : BaseEntity;
    Task<List<Dto>> GetToListAsync<Dto, Entity>(string cacheKey, Expression<Func<Dto, bool>> whereExpressionDto) where Dto : BaseDto where Entity : BaseEntity;
    Dto GetFirstOrDefault<Dto, Entity>(string cacheKey, Expression<Func<Dto, bool>> whereExpressionDto) where Dto : BaseDto where Entity : BaseEntity;
    Task<Dto> GetFirstOrDefaultAsync<Dto, Entity>(string cacheKey, Expression<Func<Dto, bool>> whereExpressionDto) where Dto : BaseDto where Entity : BaseEntity;
    /// <summary>
    /// Here Dto needs only a parameterless constructor, not BaseDto.
    /// </summary>
    Dto GetConfigToDto<Dto>(string cacheKey) where Dto : new();
    Task<Dto> GetConfigToDtoAsync<Dto>(string cacheKey) where Dto : new();
    string GetConfigToValue(string cacheKey, string configKey);
    Task<string> GetConfigToValueAsync(string cacheKey, string configKey);
}
