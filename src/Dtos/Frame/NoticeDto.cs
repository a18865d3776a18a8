using Common.Service.Dtos;
using Common.Frame.Dtos.Account;

namespace Common.Frame.Dtos.Frame;

/// <summary>
/// 通知；用户通知映射而来时 IsRead 为该用户的已读状态
/// </summary>
public class NoticeDto : AuditDto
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
    public UserDto User { get; set; }

    /// <summary>
    /// 用户通知
    /// </summary>
    public List<UserNoticeDto> UserNotices { get; set; }

    /// <summary>
    /// 是否已读
    /// </summary>
    public bool IsRead { get; set; }
}
