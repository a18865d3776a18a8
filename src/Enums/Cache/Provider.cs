namespace Common.Frame.Enums.Cache;

/// <summary>
/// 缓存提供者
/// </summary>
public enum Provider
{
    Memory,
    Redis
}
