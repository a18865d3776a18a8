namespace Common.Frame.Enums.Database;

/// <summary>
/// 数据库提供者
/// </summary>
public enum Provider
{
    SqlServer,
    PostgreSql,
    Sqlite
}
