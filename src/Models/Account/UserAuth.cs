namespace Common.Frame.Models.Account;

/// <summary>
/// Login form; the captcha key and code are only meaningful when CaptchaEnable is true.
/// </summary>
public class UserAuth
{
    /// <summary>
    /// 用户名
    /// </summary>
    public required string Username { get; set; }

    /// <summary>
    /// 密码
    /// </summary>
    public required string Password { get; set; }

    /// <summary>
    /// 验证码启用
    /// </summary>
    public bool CaptchaEnable { get; set; }

    /// <summary>
    /// 验证码密钥
    /// </summary>
    public string CaptchaKey { get; set; }

    /// <summary>
    /// 验证码代码
    /// </summary>
    public string CaptchaCode { get; set; }
}
