using Common.Service.Entities;

namespace Common.Frame.Entities.Frame;

/// <summary>
/// 字典
/// </summary>
public class DictEntity : AuditEntity
{
    /// <summary>
    /// 代码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }
}
