using Common.Frame.Enums.Database;

namespace Common.Frame.Options;

/// <summary>
/// Database settings; the Enable flags switch on Entity Framework Core diagnostics and query
/// behaviour when the context is configured.
/// </summary>
public class DatabaseOption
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

    /// <summary>
    /// 是否分离查询
    /// </summary>
    public bool EnableSplitQuery { get; set; }

    /// <summary>
    /// 是否启用检查
    /// </summary>
    public bool EnableChecks { get; set; }

    /// <summary>
    /// 是否启用敏感数据记录
    /// </summary>
    public bool EnableSensitiveDataLogging { get; set; }

    /// <summary>
    /// 是否启用详细错误
    /// </summary>
    public bool EnableDetailedErrors { get; set; }

    /// <summary>
    /// 是否启用数据审计
    /// </summary>
    public bool EnableDataAudit { get; set; }

    /// <summary>
    /// 是否数据重置
    /// </summary>
    public bool IsResetData { get; set; }
}
