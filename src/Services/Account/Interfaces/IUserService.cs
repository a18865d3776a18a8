/*
 * Extends the IAuditService<UserDto> members with paging, username lookup and existence checks,
 * and password setting. It also converts a UserDto into a UserIdentity or a claim list.
 */
using System.Security.Claims;
using Common.AspNetCore.Models;
using Common.Frame.Dtos.Account;
using Common.Service.Pager;
using Common.Service.Pager.Models;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Account.Interfaces;

/// <summary>
/// 用户服务
/// </summary>
public interface IUserService : IAuditService<UserDto>
{
    Task<IPage<UserDto>> ToPageAsync(string orgId, Page page);
    Task<IPage<UserDto>> SelectGetPageAsync(Page page);
    /// <summary>
    /// The nullable return means an unknown username can yield null.
    /// </summary>
    UserDto? GetEntityByUsername(string username);
    Task<UserDto?> GetEntityByUsernameAsync(string username);
    bool ExistUsername(string username);
    Task<bool> ExistUsernameAsync(string username);
    Task<int> PasswordAsync(string keyValue, string password);
    /// <summary>
    /// Overload applying one password to a list of keys.
    /// </summary>
    Task<int> PasswordAsync(List<string> keyValues, string password);
    UserIdentity ToUserIdentity(UserDto userDto);
    List<Claim> ToClaims(UserDto userDto);
}
