using Common.Service.Entities;

namespace Common.Frame.Entities.Account;

/// <summary>
/// 权限；ParentId 指向父级权限，顶级为 null
/// </summary>
public class PermissionEntity : AuditEntity
{
    /// <summary>
    /// 父级编号
    /// </summary>
    public string ParentId { get; set; }

    /// <summary>
    /// 父级
    /// </summary>
    public PermissionEntity Parent { get; set; }

    /// <summary>
    /// 类型
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// 代码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 图标
    /// </summary>
    public string Icon { get; set; }

    /// <summary>
    /// 方法
    /// </summary>
    public string Method { get; set; }

    /// <summary>
    /// 目标
    /// </summary>
    public string Target { get; set; }

    /// <summary>
    /// 排序号
    /// </summary>
    public int SortNumber { get; set; }

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool IsEnable { get; set; } = true;

    /// <summary>
    /// 权限角色
    /// </summary>
    public List<RolePermissionEntity> RolePermissions { get; set; }
}
