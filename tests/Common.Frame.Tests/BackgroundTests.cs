/*
 * Runs the event bus and Quartz scheduling end to end inside a started generic host. RunHosted
 * registers the Frame through the shared Frame helper and resets the database. It then runs
 * UseFrame, starts the host, hands the provider to a work delegate, stops the host and returns the
 * provider so the test can query the database afterwards. The subscriber and the job report back
 * through static TaskCompletionSource fields, because they run on instances the test never holds.
 * The greeting test publishes in a retry loop until the subscriber fires, and the cron theory
 * reads a uniquely named job back from persistent stores.
 */
using System.Text.Json;
using Common.Frame.Contexts;
using Common.Frame.Extensions;
using Common.Frame.Options;
using DotNetCore.CAP;
using Npgsql;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;

namespace Common.Frame.Tests;

/// <summary>
/// The event bus and the cron tasks, each run under the hosted services that a host would start.
/// </summary>
public class BackgroundTests
{
    /// <summary>
    /// The message arrives as a JsonElement, so the test can check the member names exactly as they
    /// were published.
    /// </summary>
    public class GreetingHandler : ICapSubscribe
    {
        /// <summary>
        /// TrySetResult ignores every delivery after the first, so repeated publishes from the
        /// retry loop cannot throw. RunContinuationsAsynchronously keeps the awaiting test from
        /// resuming on the subscriber's thread.
        /// </summary>
        public static readonly TaskCompletionSource<JsonElement> Received = new(TaskCreationOptions.RunContinuationsAsynchronously);

        [CapSubscribe("frame.tests.greeting")]
        public void Handle(JsonElement message) => Received.TrySetResult(message);
    }

    public class RecordingJob : IJob
    {
        /// <summary>
        /// Keyed by job name, so each theory case waits on its own completion source. Access is
        /// locked because the scheduler thread and the test thread both use the dictionary.
        /// </summary>
        public static readonly Dictionary<string, TaskCompletionSource> Runs = [];

        public Task Execute(IJobExecutionContext context)
        {
            lock (Runs) Runs[context.JobDetail.Key.Name].TrySetResult();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Starts the Frame in a generic host, runs the work and stops the host.
    /// </summary>
    private static async Task<IServiceProvider> RunHosted(FrameOption option, Func<IServiceProvider, Task> work)
    {
        var builder = Host.CreateApplicationBuilder();
        Frame.Register(option, builder.Services, builder.Configuration);
        var host = builder.Build();
        // The order matches Frame.Start: reset and seed, then UseFrame, and only then StartAsync,
        // which launches the hosted services.
        host.Services.UseFrameDatabase();
        host.Services.UseFrame();
        await host.StartAsync();
        // StopAsync sits in finally, so a failing or timed-out work delegate still stops the
        // hosted services before its exception propagates.
        try { await work(host.Services); }
        finally { await host.StopAsync(); }
        // The provider is returned after the stop and the host is not disposed, so scoped services
        // can still be resolved for assertions.
        return host.Services;
    }

    [Fact]
    public async Task PublishedMessage_ReachesTheSubscriber_WithMemberNamesUnchanged()
    {
        var option = Frame.Sqlite();
        // The Frame database and CAP's storage share one PostgreSQL database, while the transport
        // stays in memory.
        var database = Frame.PostgreSql("frame_bus");
        option.Database = new() { IsEnable = true, Provider = Enums.Database.Provider.PostgreSql, IsResetData = true, ConnectionString = database };
        option.EventBus = new() { IsEnable = true, StorageProvider = Enums.EventBus.StorageProvider.PostgreSql, StorageConnectionString = database, TransportProvider = Enums.EventBus.TransportProvider.Memory };
        await RunHosted(option, async provider =>
        {
            // CAP makes its tables and subscribes its groups in the background after the host has
            // started; the in-memory queue drops what is published before that.
            for (var i = 0; i < 60 && !GreetingHandler.Received.Task.IsCompleted; i++)
            {
                // A publish that reaches PostgreSQL before CAP has created its tables raises
                // PostgresException. That exception is ignored and the next round retries. Sixty
                // rounds of at most 500 ms give the subscriber about thirty seconds.
                try { await provider.Get<ICapPublisher>().PublishAsync("frame.tests.greeting", new { UserName = "Admin", IsSystem = true }); }
                catch (PostgresException) { }
                await Task.WhenAny(GreetingHandler.Received.Task, Task.Delay(500));
            }
        });

        // If the loop ran out without a delivery, this one-second wait throws TimeoutException and
        // fails the test.
        var message = await GreetingHandler.Received.Task.WaitAsync(TimeSpan.FromSeconds(1));
        Assert.Equal("Admin", message.GetProperty("UserName").GetString());
        Assert.True(message.GetProperty("IsSystem").GetBoolean());
    }

    public static TheoryData<Enums.CronTask.Provider> CronStores => [Enums.CronTask.Provider.Memory, Enums.CronTask.Provider.Sqlite, Enums.CronTask.Provider.PostgreSql];

    [Theory]
    [MemberData(nameof(CronStores))]
    public async Task ScheduledJob_Runs_AndAPersistentStoreKeepsItInTheFrameDatabase(Enums.CronTask.Provider store)
    {
        var option = Frame.Sqlite();
        // For Memory and Sqlite the cron store shares the temporary SQLite file from Frame.Sqlite.
        // Only PostgreSql swaps in a reset PostgreSQL database.
        if (store == Enums.CronTask.Provider.PostgreSql)
        {
            option.Database = new() { IsEnable = true, Provider = Enums.Database.Provider.PostgreSql, IsResetData = true, ConnectionString = Frame.PostgreSql("frame_cron") };
        }
        option.CronTask = new() { IsEnable = true, Provider = store, ConnectionString = option.Database.ConnectionString };
        // A fresh name gives each case its own entry in the shared dictionary and makes the single
        // stored row identifiable.
        var name = Guid.NewGuid().ToString("N");
        var ran = new TaskCompletionSource();
        lock (RecordingJob.Runs) RecordingJob.Runs[name] = ran;

        var provider = await RunHosted(option, async provider =>
        {
            var scheduler = await provider.GetRequiredService<ISchedulerFactory>().GetScheduler();
            // StoreDurably keeps the job detail after its one-shot trigger fires, so a persistent
            // store still holds the row checked below.
            await scheduler.ScheduleJob(JobBuilder.Create<RecordingJob>().WithIdentity(name).StoreDurably().Build(), TriggerBuilder.Create().StartNow().Build());
            await ran.Task.WaitAsync(TimeSpan.FromSeconds(30));
        });

        // The memory store leaves nothing to query. SQLite tables are unqualified and upper case,
        // while PostgreSQL ones sit in a quartz schema in lower case. The alias Value is the
        // column name SqlQuery<string> reads a scalar from.
        if (store != Enums.CronTask.Provider.Memory)
        {
            var database = provider.Get<FrameContext>().Database;
            var stored = (store == Enums.CronTask.Provider.Sqlite
                ? database.SqlQuery<string>($"SELECT job_name AS \"Value\" FROM QRTZ_JOB_DETAILS")
                : database.SqlQuery<string>($"SELECT job_name AS \"Value\" FROM quartz.qrtz_job_details")).ToList();
            // Exactly one row shows the job landed in the Frame database and that the store held
            // nothing else.
            Assert.Equal(name, Assert.Single(stored));
        }
    }
}
