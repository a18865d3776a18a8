using Common.Service.Dtos;
using Common.Frame.Dtos.Account;

namespace Common.Frame.Dtos.Trace;

/// <summary>
/// 用户操作
/// </summary>
public class UserActionDto : AuditDto
{
    /// <summary>
    /// 用户编号
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// 用户
    /// </summary>
    public UserDto User { get; set; }
}
