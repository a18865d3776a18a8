using Common.Service.Dtos;

namespace Common.Frame.Dtos.Account;

/// <summary>
/// 用户角色关联
/// </summary>
public class UserRoleDto : AuditDto
{
    /// <summary>
    /// 用户编号
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// 角色编号
    /// </summary>
    public string RoleId { get; set; }
}
