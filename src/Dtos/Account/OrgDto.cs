using Common.Service.Dtos;

namespace Common.Frame.Dtos.Account;

/// <summary>
/// 组织
/// </summary>
public class OrgDto : AuditDto
{
    /// <summary>
    /// 父级编号
    /// </summary>
    public string ParentId { get; set; }

    /// <summary>
    /// 父级
    /// </summary>
    public OrgDto Parent { get; set; }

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
}
