/*
 * Looks up configuration records by key, matching without regard to letter case. It offers
 * blocking and async forms of two queries: fetch the first matching record mapped to a DTO, or
 * only test whether any record has the key. Both forms run the same predicate straight against the
 * repository set.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using Common.EntityFramework.Extensions;
using Common.EntityFramework.Services.Interfaces;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Frame;
using Common.Frame.Entities.Frame;
using Common.Frame.Services.Frame.Interfaces;
using Common.Service.Service;
using Common.Service.Services.Interfaces;
using FluentValidation;
using Microsoft.EntityFrameworkCore;

namespace Common.Frame.Services.Frame;

public class ConfigService(
    IRepository<FrameContext, ConfigEntity> repository,
    IMapper mapper,
    IValidator<ConfigDto> validator)
    : AuditService<FrameContext, ConfigEntity, ConfigDto>(repository, mapper, validator),
        IConfigService
{
    public ConfigDto? FirstOrDefaultByKey(string key)
    {
        // Both the stored key and the argument are upper-cased inside the query, so "theme"
        // matches "THEME". No ordering is applied, so if several rows match, any one of them may
        // come back.
        var configEntity = Repository.Set().FirstOrDefault(e => e.Key.ToUpper() == key.ToUpper());
        // When no row matches, configEntity is null before mapping.
        var result = Mapper.Map<ConfigDto>(configEntity);
        return result;
    }

    public async Task<ConfigDto?> FirstOrDefaultByKeyAsync(string key)
    {
        var configEntity = await Repository.Set().FirstOrDefaultAsync(e => e.Key.ToUpper() == key.ToUpper());
        var result = Mapper.Map<ConfigDto>(configEntity);
        return result;
    }

    public bool AnyKey(string key)
    {
        // Any only tests existence and does not load or map a row.
        var any = Repository.Set().Any(e => e.Key.ToUpper() == key.ToUpper());
        return any;
    }

    public async Task<bool> AnyKeyAsync(string key)
    {
        var any = await Repository.Set().AnyAsync(e => e.Key.ToUpper() == key.ToUpper());
        return any;
    }
}
