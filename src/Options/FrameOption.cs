namespace Common.Frame.Options;

/// <summary>
/// Root settings object; every section is created empty so a missing config section never leaves it
/// null.
/// </summary>
public class FrameOption
{
    /// <summary>
    /// 数据库选项
    /// </summary>
    public DatabaseOption Database { get; set; } = new();

    /// <summary>
    /// 缓存选项
    /// </summary>
    public CacheOption Cache { get; set; } = new();

    /// <summary>
    /// 事件总线选项
    /// </summary>
    public EventBusOption EventBus { get; set; } = new();

    /// <summary>
    /// 定时任务选项
    /// </summary>
    public CronTaskOption CronTask { get; set; } = new();
}
