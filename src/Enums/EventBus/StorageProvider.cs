namespace Common.Frame.Enums.EventBus;

/// <summary>
/// 事件总线存储提供者
/// </summary>
public enum StorageProvider
{
    PostgreSql
}
