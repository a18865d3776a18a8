using Common.Service.Dtos;

namespace Common.Frame.Dtos.Account;

/// <summary>
/// 用户；IsEnable 默认启用
/// </summary>
public class UserDto : AuditDto
{
    /// <summary>
    /// 登录名
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// 密码
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// 姓名
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 昵称
    /// </summary>
    public string Nick { get; set; }

    /// <summary>
    /// 性别
    /// </summary>
    public string Gender { get; set; }

    /// <summary>
    /// 生日
    /// </summary>
    public DateTime Birthday { get; set; }

    /// <summary>
    /// 电话
    /// </summary>
    public string Phone { get; set; }

    /// <summary>
    /// 邮箱
    /// </summary>
    public string Mail { get; set; }

    /// <summary>
    /// 头像
    /// </summary>
    public string Avatar { get; set; }

    /// <summary>
    /// 是否在线
    /// </summary>
    public bool IsOnline { get; set; }

    /// <summary>
    /// 是否系统用户
    /// </summary>
    public bool IsSystem { get; set; }

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool IsEnable { get; set; } = true;

    /// <summary>
    /// 角色
    /// </summary>
    public List<RoleDto> Roles { get; set; }

    /// <summary>
    /// 组织
    /// </summary>
    public List<OrgDto> Orgs { get; set; }
}
