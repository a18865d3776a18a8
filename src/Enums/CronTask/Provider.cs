namespace Common.Frame.Enums.CronTask;

/// <summary>
/// 定时任务存储提供者
/// </summary>
public enum Provider
{
    Memory,
    SqlServer,
    PostgreSql,
    Sqlite
}
