/*
 * Covers startup. It runs the example project without an activation code and resolves every
 * registered Frame service, first on SQLite with the memory cache, then on PostgreSQL with Redis.
 * It also builds a SQL Server create script, checks out-of-range enum values, and tests the reset
 * and seed in UseFrameDatabase and the SQL UseFrame issues on SQLite. CapturedLogs is both logger
 * provider and logger, so every category writes its formatted text into one queue the tests
 * search.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Common.Frame.Contexts;
using Common.Frame.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Common.Frame.Tests;

/// <summary>
/// The licence gate, registration behind it, the database reset and UseFrame.
/// </summary>
public class StartTests
{
    private sealed class CapturedLogs : ILoggerProvider, ILogger
    {
        public readonly ConcurrentQueue<string> Messages = new();
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        /// <summary>
        /// Only the rendered text is kept, which is what the SQL assertions below match against.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => Messages.Enqueue(formatter(state, exception));
        public void Dispose() { }
    }

    [Fact]
    public async Task Example_WithoutValidActivationCode_LogsTheRefusalAndExitsZero()
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "example"))) root = Path.GetDirectoryName(root);
        var start = new ProcessStartInfo("dotnet", "run --project example") { WorkingDirectory = root, RedirectStandardOutput = true, RedirectStandardError = true };

        using var process = Process.Start(start);
        // Both streams are drained at once so the child cannot block on a full pipe. Standard
        // error is read only to keep it flowing.
        var output = process.StandardOutput.ReadToEndAsync();
        _ = process.StandardError.ReadToEndAsync();
        // After five minutes the token cancels the wait, which throws instead of hanging the run.
        await process.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token);

        // The refusal is logged and the process still exits normally.
        Assert.Equal(0, process.ExitCode);
        // The request code is printed as 32 upper-case hex characters in brackets, and the
        // activation code is empty.
        Assert.Matches(@"RequestCode: \[[0-9A-F]{32}\]", await output);
        Assert.Contains("ActivationCode: []", await output);
        Assert.Contains("not valid", await output);
    }

    [Fact]
    public void Registration_EveryServiceResolves_OnSqliteAndMemory_OnPostgreSqlAndRedis()
    {
        var sqlite = Frame.Register(Frame.Sqlite());
        var provider = sqlite.BuildServiceProvider().CreateScope().ServiceProvider;
        // Everything is resolved from one scope, so scoped registrations are allowed here.
        foreach (var service in sqlite.Where(e => e.ServiceType.Namespace.StartsWith("Common.Frame")))
        {
            Assert.NotNull(provider.GetRequiredService(service.ServiceType));
        }

        var option = Frame.Sqlite();
        option.Database = new() { IsEnable = true, Provider = Enums.Database.Provider.PostgreSql, IsResetData = true, ConnectionString = Frame.PostgreSql("frame_start") };
        option.Cache = new() { IsEnable = true, Provider = Enums.Cache.Provider.Redis, ConnectionString = Frame.Redis };
        // Start resets and seeds PostgreSQL, which must leave exactly one user, Admin.
        var postgres = Frame.Start(option);
        Assert.Equal("Admin", postgres.Get<FrameContext>().Users.Single().Id);
        Assert.IsAssignableFrom<RedisCache>(postgres.Get<IDistributedCache>());
    }

    [Fact]
    public void SqlServer_ModelScriptBuilds_WithQuartzTables()
    {
        var option = Frame.Sqlite();
        option.Database.Provider = Enums.Database.Provider.SqlServer;
        option.Database.ConnectionString = "Server=localhost;Database=Frame";
        option.CronTask = new() { IsEnable = true, Provider = Enums.CronTask.Provider.SqlServer, ConnectionString = option.Database.ConnectionString };

        // GenerateCreateScript only renders the model, so no SQL Server is needed. The Quartz
        // tables in the quartz schema show the cron store is part of the Frame model.
        var script = Frame.Register(option).BuildServiceProvider().Get<FrameContext>().Database.GenerateCreateScript();

        Assert.Contains("CREATE TABLE [Users]", script);
        Assert.Contains("CREATE TABLE [quartz].[QRTZ_JOB_DETAILS]", script);
    }

    [Fact]
    public void ProviderOutsideTheEnum_Throws()
    {
        var option = Frame.Sqlite();
        // A bad database provider surfaces only when the context is resolved, while the cache,
        // event bus and cron providers fail already in Register.
        option.Database.Provider = (Enums.Database.Provider)9;
        Assert.Throws<ArgumentOutOfRangeException>(() => Frame.Register(option).BuildServiceProvider().Get<FrameContext>());

        option = Frame.Sqlite();
        option.Cache.Provider = (Enums.Cache.Provider)9;
        Assert.Throws<ArgumentOutOfRangeException>(() => Frame.Register(option));

        option = Frame.Sqlite();
        option.EventBus = new() { IsEnable = true, StorageProvider = (Enums.EventBus.StorageProvider)9 };
        Assert.Throws<ArgumentOutOfRangeException>(() => Frame.Register(option));
        // A storage connection string is given, so only the transport provider is out of range.
        option.EventBus = new() { IsEnable = true, TransportProvider = (Enums.EventBus.TransportProvider)9, StorageConnectionString = "Host=localhost" };
        Assert.Throws<ArgumentOutOfRangeException>(() => Frame.Register(option));

        option = Frame.Sqlite();
        option.CronTask = new() { IsEnable = true, Provider = (Enums.CronTask.Provider)9, ConnectionString = "Data Source=cron.db" };
        Assert.Throws<ArgumentOutOfRangeException>(() => Frame.Register(option));
        // An enabled SQLite cron store without a connection string throws ArgumentNullException in
        // Register.
        Assert.Throws<ArgumentNullException>(() => Frame.Register(new() { CronTask = new() { IsEnable = true, Provider = Enums.CronTask.Provider.Sqlite } }));
        // option still carries the out-of-range cron provider, so Start fails inside Register
        // before any database work.
        Assert.Throws<ArgumentOutOfRangeException>(() => Frame.Start(option));
    }

    [Fact]
    public void UseFrameDatabase_ResetsAndSeeds_ThenRunsTheHook()
    {
        var provider = Frame.Register(Frame.Sqlite()).BuildServiceProvider();
        // The first call resets and seeds. The leftover row then shows that the second call resets
        // again.
        var first = provider.UseFrameDatabase();
        first.Configs.Add(new() { Key = "Leftover" });
        first.SaveChanges();
        FrameContext hooked = null;
        // The hook is static and is cleared in finally, so it cannot reach later tests.
        ServiceExtension.InitDatabaseDataAction = (_, context) => hooked = context;

        FrameContext returned;
        try { returned = provider.UseFrameDatabase(); }
        finally { ServiceExtension.InitDatabaseDataAction = null; }

        // The hook receives the very context UseFrameDatabase returns.
        Assert.Same(returned, hooked);
        var context = provider.Get<FrameContext>();
        Assert.Empty(context.Configs);
        var admin = context.Users.Include(e => e.UserOrgs).ThenInclude(e => e.Org).Single();
        // The seeded admin password is the lower-case hex SHA-256 of the UTF-8 bytes of 123456.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("123456"))), admin.Password);
        Assert.Equal("Default", Assert.Single(admin.UserOrgs).Org.Code);
        Assert.True(admin.IsEnable);
        Assert.Equal("Root", context.Orgs.Single(e => e.Code == "Default").ParentId);
        // The seed holds 13 permissions: 3 directly under Root and 9 one level below those. It
        // also holds 7 dictionaries with 18 items, 3 of them NoticeState.
        Assert.Equal(13, context.Permissions.Count());
        Assert.Equal(3, context.Permissions.Count(e => e.ParentId == "Root"));
        Assert.Equal(9, context.Permissions.Count(e => e.Parent.ParentId == "Root"));
        Assert.Equal((7, 18), (context.Dicts.Count(), context.DictItems.Count()));
        Assert.Equal(3, context.DictItems.Count(e => e.Dict.Code == "NoticeState"));
    }

    [Fact]
    public void UseFrameDatabase_WithoutReset_ReturnsNullAndTouchesNothing()
    {
        var option = Frame.Sqlite();
        var provider = Frame.Start(option);
        // Reset is turned off after Start, so UseFrameDatabase reads the option at call time,
        // returns null and keeps the Kept row.
        option.Database.IsResetData = false;
        var context = provider.Get<FrameContext>();
        context.Configs.Add(new() { Key = "Kept" });
        context.SaveChanges();

        Assert.Null(provider.UseFrameDatabase());
        Assert.Single(provider.Get<FrameContext>().Configs);
    }

    [Fact]
    public void UseFrame_OnSqlite_TurnsSynchronousOff_AndMigratesForAPersistentCronStore()
    {
        var logs = new CapturedLogs();
        var option = Frame.Sqlite();
        // The cron store shares the Frame SQLite file, which is the persistent store this test
        // needs.
        option.CronTask = new() { IsEnable = true, Provider = Enums.CronTask.Provider.Sqlite, ConnectionString = option.Database.ConnectionString };
        var services = Frame.Register(option);
        services.AddSingleton<ILoggerProvider>(logs);
        var provider = services.BuildServiceProvider();
        provider.UseFrameDatabase();
        Assert.Empty(provider.Get<FrameContext>().Database.GetAppliedMigrations());
        Assert.DoesNotContain(logs.Messages, e => e.Contains("PRAGMA synchronous = OFF"));

        provider.UseFrame();

        Assert.Contains(logs.Messages, e => e.Contains("PRAGMA synchronous = OFF"));
        Assert.Contains(logs.Messages, e => e.Contains("__EFMigrationsHistory"));
    }
}
