using Common.Service.Dtos;

namespace Common.Frame.Dtos.Frame;

/// <summary>
/// 配置
/// </summary>
public class ConfigDto : AuditDto
{
    /// <summary>
    /// 键
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// 值
    /// </summary>
    public string Value { get; set; }
}
