using Common.Service.Entities;

namespace Common.Frame.Entities.Account;

/// <summary>
/// 用户角色关联
/// </summary>
public class UserRoleEntity : AuditEntity
{
    /// <summary>
    /// 用户编号
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// 用户
    /// </summary>
    public UserEntity User { get; set; }

    /// <summary>
    /// 角色编号
    /// </summary>
    public string RoleId { get; set; }

    /// <summary>
    /// 角色
    /// </summary>
    public RoleEntity Role { get; set; }
}
