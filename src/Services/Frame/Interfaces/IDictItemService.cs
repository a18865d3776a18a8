/*
 * Adds one async paged query scoped by a dictId, returning IPage<DictItemDto> for the given Page.
 */
using Common.Frame.Dtos.Frame;
using Common.Service.Pager;
using Common.Service.Pager.Models;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Frame.Interfaces;

/// <summary>
/// 字典子项服务
/// </summary>
public interface IDictItemService : IAuditService<DictItemDto>
{
    Task<IPage<DictItemDto>> ToPageAsync(string dictId, Page page);
}
