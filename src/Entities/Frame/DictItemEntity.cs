using Common.Service.Entities;

namespace Common.Frame.Entities.Frame;

/// <summary>
/// 字典子项
/// </summary>
public class DictItemEntity : AuditEntity
{
    /// <summary>
    /// 字典编号
    /// </summary>
    public string DictId { get; set; }

    /// <summary>
    /// 字典
    /// </summary>
    public DictEntity Dict { get; set; }

    /// <summary>
    /// 代码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 排序号
    /// </summary>
    public int SortNumber { get; set; }
}
