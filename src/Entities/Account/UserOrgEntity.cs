using Common.Service.Entities;

namespace Common.Frame.Entities.Account;

/// <summary>
/// 用户组织关联
/// </summary>
public class UserOrgEntity : AuditEntity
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
    /// 组织编号
    /// </summary>
    public string OrgId { get; set; }

    /// <summary>
    /// 组织
    /// </summary>
    public OrgEntity Org { get; set; }
}
