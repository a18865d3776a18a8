/*
 * Read-through cache over the distributed cache: each method first looks up the cache key and,
 * only on a miss, loads from the database query or the config service and writes the result back
 * under the same key. List and single-entity reads filter Set<Dto, Entity>() with a DTO-level
 * predicate. Config reads either fill every public property of a new DTO from config rows keyed by
 * property name, or fetch one value by its config key. Nothing here removes or refreshes entries,
 * so a cached value stays until it is evicted elsewhere.
 */
using AutoMapper;
using Common.AspNetCore.Extensions;
using Common.EntityFramework.Services.Interfaces;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Frame;
using Common.Frame.Entities.Frame;
using Common.Frame.Services.Cache.Interfaces;
using Common.Frame.Services.Frame.Interfaces;
using Common.Service.Dtos;
using Common.Service.Entities;
using Common.Service.Service;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using System.Linq.Expressions;
using System.Reflection;

namespace Common.Frame.Services.Cache
{
    /// <summary>
    /// 数据缓存操作服务
    /// </summary>
    /// <param name="distributedCache">分布式缓存接口</param>
    public class DataService(IRepository<FrameContext, AuditEntity> repository, IMapper mapper, IValidator<AuditDto> validator, IDistributedCache distributedCache, IConfigService configService) : AuditService<FrameContext, AuditEntity, AuditDto>(repository, mapper, validator), IDataService
    {
        #region 属性
        /// <summary>
        /// 分布式缓存
        /// </summary>
        public IDistributedCache DistributedCache { get; } = distributedCache;
        /// <summary>
        /// 参数服务
        /// </summary>
        public IConfigService ConfigService { get; } = configService;
        #endregion

        #region 获取集合
        public List<Dto> GetToList<Dto, Entity>(string cacheKey, Expression<Func<Dto, bool>> whereExpressionDto)
            where Dto : BaseDto
            where Entity : BaseEntity
        {
            // A null result is the only cache-miss signal; an empty list that was stored earlier
            // counts as a hit.
            List<Dto> results = DistributedCache.Get<List<Dto>>(cacheKey);
            if (results == null)
            {
                // The query is materialized into a list before storing, so even zero matches cache
                // an empty list and later calls skip the database.
                results = [.. Set<Dto, Entity>().Where(whereExpressionDto)];
                DistributedCache.Set(cacheKey, results);
            }
            return results;
        }
        public async Task<List<Dto>> GetToListAsync<Dto, Entity>(string cacheKey, Expression<Func<Dto, bool>> whereExpressionDto)
            where Dto : BaseDto
            where Entity : BaseEntity
        {
            List<Dto> results = await DistributedCache.GetAsync<List<Dto>>(cacheKey);
            if (results == null)
            {
                // Same flow as GetToList: the list is never null, so empty results are cached too.
                results = await Set<Dto, Entity>().Where(whereExpressionDto).ToListAsync();
                await DistributedCache.SetAsync(cacheKey, results);
            }
            return results;
        }
        #endregion

        #region 获取单个
        public Dto GetFirstOrDefault<Dto, Entity>(string cacheKey, Expression<Func<Dto, bool>> whereExpressionDto)
            where Dto : BaseDto
            where Entity : BaseEntity
        {
            Dto value = DistributedCache.Get<Dto>(cacheKey);
            if (value == null)
            {
                value = Set<Dto, Entity>().Where(whereExpressionDto).FirstOrDefault();
                // Unlike the list methods, a missing row is not cached, so every lookup of an
                // absent record queries the database again.
                if (value != null)
                {
                    DistributedCache.Set(cacheKey, value);
                }
            }
            return value;
        }
        public async Task<Dto> GetFirstOrDefaultAsync<Dto, Entity>(string cacheKey, Expression<Func<Dto, bool>> whereExpressionDto)
            where Dto : BaseDto
            where Entity : BaseEntity
        {
            Dto value = await DistributedCache.GetAsync<Dto>(cacheKey);
            if (value == null)
            {
                value = await Set<Dto, Entity>().Where(whereExpressionDto).FirstOrDefaultAsync();
                if (value != null)
                {
                    // Only found DTOs are written, matching the synchronous version.
                    await DistributedCache.SetAsync(cacheKey, value);
                }
            }
            return value;
        }
        #endregion

        #region 获取配置Dto
        public Dto GetConfigToDto<Dto>(string cacheKey) where Dto : new()
        {
            Dto value = DistributedCache.Get<Dto>(cacheKey);
            if (value == null)
            {
                value = new Dto();
                // GetType() uses the runtime type, and every public property is filled, including
                // ones with no matching config row.
                PropertyInfo[] props = value.GetType().GetProperties();
                IEnumerable<string> keys = props.Select(e => e.Name);
                // Config rows are fetched in one query whose keys are the property names, e.g.
                // properties Host and Port select rows with Key "Host" or "Port".
                List<ConfigDto> dataOrigin = ConfigService.ToList(e => keys.Contains(e.Key));
                foreach (PropertyInfo prop in props)
                {
                    // If several rows share a key, the first one returned wins; a property without
                    // a row gets null.
                    string propValue = dataOrigin.FirstOrDefault(e => e.Key == prop.Name)?.Value;
                    // The config value is a string, so each property must accept a string;
                    // otherwise SetValue throws.
                    prop.SetValue(value, propValue);
                }
                // The DTO is cached even when every property stayed null, so config rows added
                // later are not seen until this key leaves the cache.
                DistributedCache.Set(cacheKey, value);
            }
            return value;
        }
        public async Task<Dto> GetConfigToDtoAsync<Dto>(string cacheKey) where Dto : new()
        {
            Dto value = await DistributedCache.GetAsync<Dto>(cacheKey);
            if (value == null)
            {
                value = new Dto();
                PropertyInfo[] props = value.GetType().GetProperties();
                IEnumerable<string> keys = props.Select(e => e.Name);
                // Same single query on property names as the synchronous version.
                List<ConfigDto> data = await ConfigService.ToListAsync(e => keys.Contains(e.Key));
                foreach (PropertyInfo prop in props)
                {
                    string propValue = data.FirstOrDefault(e => e.Key == prop.Name)?.Value;
                    prop.SetValue(value, propValue);
                }
                await DistributedCache.SetAsync(cacheKey, value);
            }
            return value;
        }
        #endregion

        #region 获取配置Value
        public string GetConfigToValue(string cacheKey, string configKey)
        {
            // The cache key and config key are separate, so one config key can be cached under
            // several cache keys.
            string value = DistributedCache.GetString(cacheKey);
            if (value == null)
            {
                value = ConfigService.FirstOrDefaultByKey(configKey)?.Value;
                // A missing config row or a null value is not cached, so the next call checks the
                // config service again.
                if (value != null)
                {
                    DistributedCache.SetString(cacheKey, value);
                }
            }
            return value;
        }
        public async Task<string> GetConfigToValueAsync(string cacheKey, string configKey)
        {
            string value = await DistributedCache.GetStringAsync(cacheKey);
            if (value == null)
            {
                ConfigDto config = await ConfigService.FirstOrDefaultByKeyAsync(configKey);
                // The null-conditional turns a missing config row into a null value instead of an
                // exception.
                value = config?.Value;
                if (value != null)
                {
                    await DistributedCache.SetStringAsync(cacheKey, value);
                }
            }
            return value;
        }
        #endregion
    }
}
