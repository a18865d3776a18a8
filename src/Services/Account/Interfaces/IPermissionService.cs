/*
 * Extends the IAuditService<PermissionDto> members with queries keyed by a user id. There are flat
 * lists, trees and child ids of given keys in sync and async pairs, plus async-only lookup and
 * boolean check against a target string.
 */
using Common.Frame.Dtos.Account;
using Common.Frame.Models.Account;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Account.Interfaces;

/// <summary>
/// 权限服务
/// </summary>
public interface IPermissionService : IAuditService<PermissionDto>
{
    List<PermissionDto> GetListByUserId(string userId);
    Task<List<PermissionDto>> GetListByUserIdAsync(string userId);
    /// <summary>
    /// parentId defaults to the literal "Root".
    /// </summary>
    List<Permission> GetTreeByUserId(string userId, string parentId = "Root");
    Task<List<Permission>> GetTreeByUserIdAsync(string userId, string parentId = "Root");
    List<string> GetChildrenIds(List<string> keyValues);
    Task<List<string>> GetChildrenIdsAsync(List<string> keyValues);
    Task<List<PermissionDto>> GetTargetAsync(string userId, string target);
    Task<bool> CheckTargetAsync(string userId, string target);
}
