namespace Common.Frame.Models.Account;

/// <summary>
/// Password change form holding both the old and new password.
/// </summary>
public class UserPassword
{
    /// <summary>
    /// 旧密码
    /// </summary>
    public required string PasswordOld { get; set; }

    /// <summary>
    /// 新密码
    /// </summary>
    public required string PasswordNew { get; set; }
}
