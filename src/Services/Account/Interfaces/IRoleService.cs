/*
 * Extends the IAuditService<RoleDto> members for one role key. User paging and the add, delete and
 * update calls taking id lists are async only. Permission lists and trees come in sync and async
 * pairs.
 */
using Common.Frame.Dtos.Account;
using Common.Frame.Models.Account;
using Common.Service.Pager;
using Common.Service.Pager.Models;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Account.Interfaces;

/// <summary>
/// 角色服务
/// </summary>
public interface IRoleService : IAuditService<RoleDto>
{
    Task<IPage<UserDto>> UserGetPageAsync(string keyValue, Page page);
    Task<int> UserAddAsync(string keyValue, List<string> userIds);
    Task<int> UserDeleteAsync(string keyValue, List<string> userIds);
    Task<int> UserUpdateAsync(string keyValue, List<string> userIds);
    List<PermissionDto> PermissionGetDto(string keyValue);
    Task<List<PermissionDto>> PermissionGetDtoAsync(string keyValue);
    /// <summary>
    /// parentId defaults to the literal "Root", matching the other tree methods.
    /// </summary>
    List<Permission> PermissionGetTree(string keyValue, string parentId = "Root");
    Task<List<Permission>> PermissionGetTreeAsync(string keyValue, string parentId = "Root");
    /// <summary>
    /// Takes a whole list of permission ids for the role and returns an int.
    /// </summary>
    Task<int> PermissionUpdateAsync(string keyValue, List<string> permissionIds);
}
