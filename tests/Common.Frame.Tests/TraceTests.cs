/*
 * Tests the retention deletes of the user action and data audit services, and the interceptors
 * that stamp audit times and write data audit rows. AddAged inserts one row per entry of Ages and
 * then moves its CreateAt into the past with ExecuteUpdate, which writes straight to the database.
 * The delete theory runs the cutoffs from widest to narrowest, so each removes exactly one more
 * row.
 */
using Common.Frame.Contexts;
using Common.Frame.Entities.Frame;
using Common.Frame.Entities.Trace;
using Common.Frame.Services.Trace.Interfaces;
using Common.Service.Entities;
using Microsoft.EntityFrameworkCore;

namespace Common.Frame.Tests;

/// <summary>
/// Log clean-up and the two audit interceptors.
/// </summary>
public class TraceTests
{
    /// <summary>
    /// Ages in days, one per cutoff below. Three months removes 100, one month 40, one week 10, one
    /// day 2, 0.25 days removes 0.5, and DeleteAll removes 0.
    /// </summary>
    private static readonly double[] Ages = [100, 40, 10, 2, 0.5, 0];

    /// <summary>
    /// Adds one row for each age in days; CreateAt is set afterwards, since adding stamps it.
    /// </summary>
    private static void AddAged<T>(FrameContext context, Func<T> create) where T : AuditEntity
    {
        foreach (var age in Ages)
        {
            var row = create();
            context.Add(row);
            context.SaveChanges();
            var at = DateTime.Now.AddDays(-age).AddMinutes(-1);
            // ExecuteUpdate skips change tracking and SaveChanges interceptors, so the back-dated
            // value is not stamped over.
            context.Set<T>().Where(e => e.Id == row.Id).ExecuteUpdate(s => s.SetProperty(e => e.CreateAt, at));
        }
    }

    public static TheoryData<string> Services => ["UserAction", "DataAudit"];

    [Theory]
    [MemberData(nameof(Services))]
    public async Task Delete_RemovesOnlyRowsBeforeTheCutoff_AndReturnsRowsDeleted(string service)
    {
        var provider = Frame.Start();
        var context = provider.Get<FrameContext>();
        Func<Task<int>>[] deletes;
        if (service == "UserAction")
        {
            AddAged(context, () => new UserActionEntity { UserId = "Admin" });
            var actions = provider.Get<IUserActionService>();
            deletes = [actions.DeleteM3Async, actions.DeleteM1Async, actions.DeleteW1Async, actions.DeleteD1Async, () => actions.DeleteDayAsync(0.25), actions.DeleteAllAsync];
        }
        else
        {
            AddAged(context, () => new DataAuditEntity { TableName = "Users" });
            var audits = provider.Get<IDataAuditService>();
            deletes = [audits.DeleteM3Async, audits.DeleteM1Async, audits.DeleteW1Async, audits.DeleteD1Async, () => audits.DeleteDayAsync(0.25), audits.DeleteAllAsync];
        }

        foreach (var delete in deletes)
        {
            // Each cutoff must remove exactly the one row that the previous, wider cutoff left
            // behind.
            Assert.Equal(1, await delete());
        }
        // DeleteAll on the emptied table returns 0.
        Assert.Equal(0, await deletes[^1]());
    }

    [Fact]
    public void AuditTimes_StampedOnCreateAndOnUpdate()
    {
        var context = Frame.Start().Get<FrameContext>();
        var config = new ConfigEntity { Key = "A" };
        context.Add(config);
        context.SaveChanges();
        // CreateAt is stamped with local time on insert, and UpdateAt stays null until a later
        // save changes the entity.
        Assert.InRange(config.CreateAt, DateTime.Now.AddMinutes(-1), DateTime.Now);
        Assert.Null(config.UpdateAt);

        config.Value = "changed";
        context.SaveChanges();
        Assert.InRange(config.UpdateAt.Value, config.CreateAt, DateTime.Now);
    }

    [Fact]
    public void DataAudit_OneRowPerChangedEntity_OnlyWhenEnabled()
    {
        // Audit is off by default, so even the seed writes no audit rows.
        Assert.Empty(Frame.Start().Get<FrameContext>().DataAudits);

        var option = Frame.Sqlite();
        option.Database.EnableDataAudit = true;
        var context = Frame.Start(option).Get<FrameContext>();
        var seeded = context.DataAudits.Count();
        // With audit on, the seed is audited too. The expected count is the sum of the seeded
        // groups, including the 13 permissions, 7 dictionaries and 18 items checked in StartTests.
        Assert.Equal(1 + 2 + 1 + 13 + 7 + 18, seeded);

        var (a, b) = (new ConfigEntity { Key = "A" }, new ConfigEntity { Key = "B" });
        context.AddRange(a, b);
        context.SaveChanges();
        a.Value = "changed";
        context.Remove(b);
        context.SaveChanges();

        // Two adds, then one modify and one delete in the second save. Sorting ChangeType as
        // strings gives Added, Added, Deleted, Modified.
        Assert.Equal(["Added", "Added", "Deleted", "Modified"], context.DataAudits.Where(e => e.TableName == "Configs").OrderBy(e => e.ChangeType).Select(e => e.ChangeType));
        // Values holds the entity as JSON: the new value for a modification, the removed key for a
        // deletion.
        Assert.Contains("\"Value\":\"changed\"", context.DataAudits.Single(e => e.ChangeType == "Modified").Values);
        Assert.Contains("\"Key\":\"B\"", context.DataAudits.Single(e => e.ChangeType == "Deleted").Values);
    }
}
