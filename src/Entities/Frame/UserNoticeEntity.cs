using Common.Service.Entities;

namespace Common.Frame.Entities.Frame;

/// <summary>
/// 用户通知
/// </summary>
public class UserNoticeEntity : AuditEntity
{
    /// <summary>
    /// 用户编号
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// 通知编号
    /// </summary>
    public string NoticeId { get; set; }

    /// <summary>
    /// 通知
    /// </summary>
    public NoticeEntity Notice { get; set; }

    /// <summary>
    /// 是否已读
    /// </summary>
    public bool IsRead { get; set; }
}
