/*
 * Routes EF Core's synchronous and asynchronous save hooks to one helper, which turns every
 * pending insert, update or delete in the change tracker into a DataAuditEntity added to the same
 * context before the save proceeds. The result passed in is returned unchanged.
 */
using System.Text.Json;
using Common.Frame.Entities.Trace;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Common.Frame.Interceptors;

/// <summary>
/// 数据审计拦截器；同一次保存中为每个新增、修改、删除的实体添加一条数据审计记录（审计记录本身除外）
/// </summary>
public class DataAuditInterceptor : SaveChangesInterceptor
{
    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        AddDataAudits(eventData.Context);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        AddDataAudits(eventData.Context);
        return ValueTask.FromResult(result);
    }

    private static void AddDataAudits(DbContext context)
    {
        // A save event without a context records nothing.
        if (context is null) return;

        // ToList builds every record before AddRange, so the tracker is not changed while its
        // entries are enumerated. For example, one deleted UserEntity yields ChangeType "Deleted"
        // and its original values as JSON.
        var dataAudits = context.ChangeTracker.Entries()
            .Where(e => e.Entity is not DataAuditEntity && e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            .Select(e => new DataAuditEntity
            {
                TableName = e.Metadata.GetTableName(),
                ChangeType = e.State.ToString(),
                // 删除时记录原值，其余记录当前值
                Values = JsonSerializer.Serialize(e.Properties.ToDictionary(p => p.Metadata.Name, p => e.State == EntityState.Deleted ? p.OriginalValue : p.CurrentValue)),
                CreateAt = DateTime.Now,
            })
            .ToList();

        context.AddRange(dataAudits);
    }
}
