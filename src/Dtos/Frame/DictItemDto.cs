using Common.Service.Dtos;

namespace Common.Frame.Dtos.Frame;

/// <summary>
/// 字典子项
/// </summary>
public class DictItemDto : AuditDto
{
    /// <summary>
    /// 字典编号
    /// </summary>
    public string DictId { get; set; }

    /// <summary>
    /// 字典
    /// </summary>
    public DictDto Dict { get; set; }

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
