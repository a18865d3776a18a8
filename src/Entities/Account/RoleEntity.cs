using Common.Service.Entities;

namespace Common.Frame.Entities.Account;

/// <summary>
/// 角色；IsEnable 默认启用
/// </summary>
public class RoleEntity : AuditEntity
{
    /// <summary>
    /// 是否启用
    /// </summary>
    public bool IsEnable { get; set; } = true;

    /// <summary>
    /// 角色用户
    /// </summary>
    public List<UserRoleEntity> UserRoles { get; set; }

    /// <summary>
    /// 角色权限
    /// </summary>
    public List<RolePermissionEntity> RolePermissions { get; set; }
}
