/*
 * Extends the IAuditService<OrgDto> members with tree and child-id lookups in sync and async
 * pairs, and with async paging, adding, deleting and updating of the users of one OrgDto key by id
 * list.
 */
using Common.Frame.Dtos.Account;
using Common.Frame.Models.Account;
using Common.Service.Pager;
using Common.Service.Pager.Models;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Account.Interfaces;

/// <summary>
/// 系统机构服务
/// </summary>
public interface IOrgService : IAuditService<OrgDto>
{
    /// <summary>
    /// Omitting parentId passes the literal "Root".
    /// </summary>
    List<Org> GetTree(string parentId = "Root");
    Task<List<Org>> GetTreeAsync(string parentId = "Root");
    List<string> GetChildrenIds(List<string> keyValues);
    Task<List<string>> GetChildrenIdsAsync(List<string> keyValues);
    Task<IPage<UserDto>> UserGetPageAsync(string keyValue, Page page);
    Task<int> UserAddAsync(string keyValue, List<string> userIds);
    Task<int> UserDeleteAsync(string keyValue, List<string> userIds);
    Task<int> UserUpdateAsync(string keyValue, List<string> userIds);
}
