using Common.Service.Entities;
using Common.Frame.Entities.Account;

namespace Common.Frame.Entities.Frame;

/// <summary>
/// 通知；User 为创建者（CreateBy）
/// </summary>
public class NoticeEntity : AuditEntity
{
    /// <summary>
    /// 标题
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// 发布时间
    /// </summary>
    public DateTime? PublishTime { get; set; }

    /// <summary>
    /// 创建用户
    /// </summary>
    public UserEntity User { get; set; }

    /// <summary>
    /// 用户通知
    /// </summary>
    public List<UserNoticeEntity> UserNotices { get; set; }
}
