using Common.Service.Dtos;

namespace Common.Frame.Dtos.Account;

/// <summary>
/// 用户组织关联
/// </summary>
public class UserOrgDto : AuditDto
{
    /// <summary>
    /// 用户编号
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// 组织编号
    /// </summary>
    public string OrgId { get; set; }
}
