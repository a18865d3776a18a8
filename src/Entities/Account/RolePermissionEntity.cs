using Common.Service.Entities;

namespace Common.Frame.Entities.Account;

/// <summary>
/// 角色权限关联
/// </summary>
public class RolePermissionEntity : AuditEntity
{
    /// <summary>
    /// 角色编号
    /// </summary>
    public string RoleId { get; set; }

    /// <summary>
    /// 角色
    /// </summary>
    public RoleEntity Role { get; set; }

    /// <summary>
    /// 权限编号
    /// </summary>
    public string PermissionId { get; set; }

    /// <summary>
    /// 权限
    /// </summary>
    public PermissionEntity Permission { get; set; }
}
