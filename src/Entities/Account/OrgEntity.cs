using Common.Service.Entities;

namespace Common.Frame.Entities.Account;

/// <summary>
/// 组织；ParentId 指向父级组织，顶级为 null
/// </summary>
public class OrgEntity : AuditEntity
{
    /// <summary>
    /// 父级编号
    /// </summary>
    public string ParentId { get; set; }

    /// <summary>
    /// 父级
    /// </summary>
    public OrgEntity Parent { get; set; }

    /// <summary>
    /// 代码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool IsEnable { get; set; } = true;

    /// <summary>
    /// 组织用户
    /// </summary>
    public List<UserOrgEntity> UserOrgs { get; set; }
}
