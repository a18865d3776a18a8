using Common.Frame.Entities.Account;
using Common.Frame.Entities.Frame;
using Common.Frame.Entities.Trace;
using Common.Frame.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Common.Frame.Contexts;

/// <summary>
/// 框架数据上下文；关系按导航属性与外键名约定生成，通知的创建用户经 CreateBy 关联
/// </summary>
public class FrameContext(DbContextOptions<FrameContext> options) : DbContext(options)
{
    /// <summary>
    /// 用户
    /// </summary>
    public DbSet<UserEntity> Users { get; set; }

    /// <summary>
    /// 角色
    /// </summary>
    public DbSet<RoleEntity> Roles { get; set; }

    /// <summary>
    /// 组织
    /// </summary>
    public DbSet<OrgEntity> Orgs { get; set; }

    /// <summary>
    /// 权限
    /// </summary>
    public DbSet<PermissionEntity> Permissions { get; set; }

    /// <summary>
    /// 用户角色
    /// </summary>
    public DbSet<UserRoleEntity> UserRoles { get; set; }

    /// <summary>
    /// 用户组织
    /// </summary>
    public DbSet<UserOrgEntity> UserOrgs { get; set; }

    /// <summary>
    /// 角色权限
    /// </summary>
    public DbSet<RolePermissionEntity> RolePermissions { get; set; }

    /// <summary>
    /// 配置
    /// </summary>
    public DbSet<ConfigEntity> Configs { get; set; }

    /// <summary>
    /// 字典
    /// </summary>
    public DbSet<DictEntity> Dicts { get; set; }

    /// <summary>
    /// 字典子项
    /// </summary>
    public DbSet<DictItemEntity> DictItems { get; set; }

    /// <summary>
    /// 通知
    /// </summary>
    public DbSet<NoticeEntity> Notices { get; set; }

    /// <summary>
    /// 用户通知
    /// </summary>
    public DbSet<UserNoticeEntity> UserNotices { get; set; }

    /// <summary>
    /// 数据审计
    /// </summary>
    public DbSet<DataAuditEntity> DataAudits { get; set; }

    /// <summary>
    /// 用户操作
    /// </summary>
    public DbSet<UserActionEntity> UserActions { get; set; }

    protected override void ConfigureConventions(ModelConfigurationBuilder builder)
    {
        // 时间均为本地时间，PostgreSQL 以不带时区的时间戳保存
        if (Database.IsNpgsql())
        {
            builder.Properties<DateTime>().HaveColumnType("timestamp without time zone");
        }
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        builder.Entity<NoticeEntity>().HasOne(e => e.User).WithMany().HasForeignKey(e => e.CreateBy);

        ServiceExtension.UseCronTask(builder, this);
    }
}
