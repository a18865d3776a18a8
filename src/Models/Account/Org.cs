using Common.Frame.Dtos.Account;

namespace Common.Frame.Models.Account;

/// <summary>
/// Tree node for an organisation; Open, Checked and IsParent hold tree view display state, and
/// Children starts empty so leaves need no null check.
/// </summary>
public class Org
{
    /// <summary>
    /// 编号
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// 代码
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool Enable { get; set; }

    /// <summary>
    /// 是否展开
    /// </summary>
    public bool Open { get; set; }

    /// <summary>
    /// 是否选中
    /// </summary>
    public bool Checked { get; set; }

    /// <summary>
    /// 是否父节点
    /// </summary>
    public bool IsParent { get; set; }

    /// <summary>
    /// 数据
    /// </summary>
    public OrgDto Data { get; set; } = null;

    /// <summary>
    /// 子集
    /// </summary>
    public List<Org> Children { get; set; } = [];
}
