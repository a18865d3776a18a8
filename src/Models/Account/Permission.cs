using Common.Frame.Dtos.Account;

namespace Common.Frame.Models.Account;

/// <summary>
/// Tree node for a permission, shaped like Org plus Icon and Target; Data holds the source row and
/// defaults to null, so check it before use.
/// </summary>
public class Permission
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
    /// 图标
    /// </summary>
    public string Icon { get; set; }

    /// <summary>
    /// 目标
    /// </summary>
    public string Target { get; set; }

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
    public PermissionDto Data { get; set; } = null;

    /// <summary>
    /// 子集
    /// </summary>
    public List<Permission> Children { get; set; } = [];
}
