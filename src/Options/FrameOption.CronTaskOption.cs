using Common.Frame.Enums.CronTask;

namespace Common.Frame.Options;

/// <summary>
/// Scheduled job settings; Provider and ConnectionString choose where job data is kept.
/// </summary>
public class CronTaskOption
{
    /// <summary>
    /// 是否启用
    /// </summary>
    public bool IsEnable { get; set; }

    /// <summary>
    /// 提供者
    /// </summary>
    public Provider Provider { get; set; }

    /// <summary>
    /// 连接字符串
    /// </summary>
    public string ConnectionString { get; set; }
}
