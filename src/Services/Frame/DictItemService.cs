/*
 * Reads dictionary items through the repository. Each query eager-loads the parent dictionary,
 * then uses AutoMapper's configuration to project entities into DTOs before filtering, so callers'
 * filter expressions are written against DTO properties rather than entity properties. The list
 * overrides sort results by SortNumber, while the single-item lookups take the first match in
 * whatever order the query yields. Both the sync and async variants override the base audit
 * service's query methods.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Common.EntityFramework.Extensions;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Frame;
using Common.Frame.Entities.Frame;
using Common.Frame.Services.Frame.Interfaces;
using Common.Service.Pager;
using Common.Service.Pager.Models;
using Common.Service.Service;
using Common.Service.Services.Interfaces;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Common.Frame.Services.Frame;
/// <inheritdoc />
public class DictItemService : AuditService<FrameContext, DictItemEntity, DictItemDto>, IDictItemService
{
    /// <inheritdoc />
    public DictItemService(Common.EntityFramework.Services.Interfaces.IRepository<FrameContext, DictItemEntity> repository, IMapper mapper, IValidator<DictItemDto> validator) : base(repository, mapper, validator)
    {
    }

    /// <summary>
    /// Returns one page of the items whose projected DictId equals dictId, using the pager's
    /// ToPageAsync extension. Unlike the list methods, this query applies no ordering before
    /// paging.
    /// </summary>
    public async Task<IPage<DictItemDto>> ToPageAsync(string dictId,Page page)
        => await Repository.Set()
        .Include(e => e.Dict)
        .ProjectTo<DictItemDto>(Mapper.ConfigurationProvider)
        .Where(e => e.DictId == dictId)
        .ToPageAsync(page);

    /// <inheritdoc />
    public override List<DictItemDto> ToList(Expression<Func<DictItemDto, bool>> whereExpressionDto)
        => Repository.Set()
        .Include(e => e.Dict)
        .ProjectTo<DictItemDto>(Mapper.ConfigurationProvider)
        .Where(whereExpressionDto)
        .OrderBy(e => e.SortNumber)
        .ToList();

    /// <inheritdoc />
    public override async Task<List<DictItemDto>> ToListAsync(Expression<Func<DictItemDto, bool>> whereExpressionDto)
        => await Repository.Set()
        .Include(e => e.Dict)
        .ProjectTo<DictItemDto>(Mapper.ConfigurationProvider)
        .Where(whereExpressionDto)
        .OrderBy(e => e.SortNumber)
        .ToListAsync();

    /// <inheritdoc />
    public override DictItemDto FirstOrDefault(Expression<Func<DictItemDto, bool>> whereExpressionDto)
        => Repository.Set()
        .Include(e => e.Dict)
        .ProjectTo<DictItemDto>(Mapper.ConfigurationProvider)
        .Where(whereExpressionDto)
        .FirstOrDefault();

    /// <inheritdoc />
    public override async Task<DictItemDto?> FirstOrDefaultAsync(Expression<Func<DictItemDto, bool>> whereExpressionDto)
        => await Repository.Set()
        .Include(e => e.Dict)
        .ProjectTo<DictItemDto>(Mapper.ConfigurationProvider)
        .Where(whereExpressionDto)
        .FirstOrDefaultAsync();
}
