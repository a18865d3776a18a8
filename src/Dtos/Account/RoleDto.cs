using Common.Service.Dtos;

namespace Common.Frame.Dtos.Account;

/// <summary>
/// 角色；IsEnable 默认启用
/// </summary>
public class RoleDto : AuditDto
{
    /// <summary>
    /// 是否启用
    /// </summary>
    public bool IsEnable { get; set; } = true;
}
