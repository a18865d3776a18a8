using Common.Service.Dtos;

namespace Common.Frame.Dtos.Account;

/// <summary>
/// 角色权限关联
/// </summary>
public class RolePermissionDto : AuditDto
{
    /// <summary>
    /// 角色编号
    /// </summary>
    public string RoleId { get; set; }

    /// <summary>
    /// 权限编号
    /// </summary>
    public string PermissionId { get; set; }
}
