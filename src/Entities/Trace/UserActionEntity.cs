using Common.Service.Entities;
using Common.Frame.Entities.Account;

namespace Common.Frame.Entities.Trace;

/// <summary>
/// 用户操作
/// </summary>
public class UserActionEntity : AuditEntity
{
    /// <summary>
    /// 用户编号
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// 用户
    /// </summary>
    public UserEntity User { get; set; }
}
