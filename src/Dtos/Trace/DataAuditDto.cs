using Common.Service.Dtos;

namespace Common.Frame.Dtos.Trace;

/// <summary>
/// 数据审计
/// </summary>
public class DataAuditDto : AuditDto
{
    /// <summary>
    /// 表名
    /// </summary>
    public string TableName { get; set; }

    /// <summary>
    /// 变更类型（Added、Modified、Deleted）
    /// </summary>
    public string ChangeType { get; set; }

    /// <summary>
    /// 变更后的值（JSON）
    /// </summary>
    public string Values { get; set; }
}
