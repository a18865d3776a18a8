using Common.Service.Dtos;

namespace Common.Frame.Dtos.Frame;

/// <summary>
/// 字典
/// </summary>
public class DictDto : AuditDto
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
