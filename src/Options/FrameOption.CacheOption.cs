using Common.Frame.Enums.Cache;

namespace Common.Frame.Options;

/// <summary>
/// Cache settings; Provider picks the backend and ConnectionString is read for that provider.
/// </summary>
public class CacheOption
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
