/*
 * Shared helpers that build a Frame container for the tests. Sqlite gives an option with a new
 * temporary SQLite file and the memory cache. Register fills a service collection with the Frame
 * services and the configured database, cache, event bus and cron parts. Start builds the provider
 * and runs UseFrameDatabase, then UseFrame. Get resolves from a new scope on each call, so every
 * call receives its own scoped instances, such as a separate FrameContext.
 */
using Common.Frame.Contexts;
using Common.Frame.Extensions;
using Common.Frame.Options;
using Common.Frame.Services.Account;
using Common.Frame.Services.Account.Interfaces;
using Common.Frame.Services.Cache;
using Common.Frame.Services.Cache.Interfaces;
using Common.Frame.Services.Frame;
using Common.Frame.Services.Frame.Interfaces;
using Common.Frame.Services.Trace;
using Common.Frame.Services.Trace.Interfaces;
using FluentValidation;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Frame.Tests;

/// <summary>
/// Builds the container as AddFrame's lines after the licence check do, then starts it as a host
/// would. PostgreSQL and Redis are reached through environment settings with localhost defaults.
/// </summary>
public static class Frame
{
    /// <summary>
    /// FRAME_TEST_POSTGRES should hold only the host and credentials, since each caller's database
    /// name is appended after it.
    /// </summary>
    public static string PostgreSql(string database) =>
        $"{Environment.GetEnvironmentVariable("FRAME_TEST_POSTGRES") ?? "Host=localhost;Port=5432;Username=postgres;Password=postgres"};Database={database}";

    public static string Redis => Environment.GetEnvironmentVariable("FRAME_TEST_REDIS") ?? "localhost:6379";

    /// <summary>
    /// A new file name per call gives every test its own database, and IsResetData has
    /// UseFrameDatabase recreate and seed it.
    /// </summary>
    public static FrameOption Sqlite() => new()
    {
        Database = new() { IsEnable = true, Provider = Enums.Database.Provider.Sqlite, IsResetData = true, ConnectionString = $"Data Source={Path.Combine(Path.GetTempPath(), $"frame-{Guid.NewGuid():N}.db")}" },
        Cache = new() { IsEnable = true, Provider = Enums.Cache.Provider.Memory },
    };

    /// <summary>
    /// services is either a host's collection, as in BackgroundTests, or a new one. configuration
    /// falls back to an empty one for AddCronTask.
    /// </summary>
    public static IServiceCollection Register(FrameOption option, IServiceCollection services = null, IConfiguration configuration = null)
    {
        services ??= new ServiceCollection();
        services.AddLogging();

        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IRoleService, RoleService>();
        services.AddScoped<IOrgService, OrgService>();
        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<INoticeService, NoticeService>();
        services.AddScoped<IConfigService, ConfigService>();
        services.AddScoped<IDictService, DictService>();
        services.AddScoped<IDictItemService, DictItemService>();
        services.AddScoped<IUserActionService, UserActionService>();
        services.AddScoped<IDataAuditService, DataAuditService>();
        services.AddScoped<IDataService, DataService>();
        // Scanning every loaded assembly picks up AutoMapper profiles and validators from the
        // Frame and test assemblies alike.
        services.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());
        services.AddValidatorsFromAssemblies(AppDomain.CurrentDomain.GetAssemblies());

        ServiceExtension.FrameOption = option;
        // FrameOption is process-wide and shapes the FrameContext model, which EF caches per internal
        // service provider: each test container builds its own.
        services.ConfigureDbContext<FrameContext>(builder => builder.EnableServiceProviderCaching(false));
        services.AddDatabase(option.Database);
        services.AddCache(option.Cache);
        services.AddEventBus(option.EventBus);
        services.AddCronTask(option.CronTask, configuration ?? new ConfigurationBuilder().Build());
        return services;
    }

    /// <summary>
    /// A started Frame: registered, database reset and seeded, UseFrame run.
    /// </summary>
    public static IServiceProvider Start(FrameOption option = null)
    {
        // The database is reset and seeded before UseFrame runs against it.
        var provider = Register(option ?? Sqlite()).BuildServiceProvider();
        provider.UseFrameDatabase();
        provider.UseFrame();
        return provider;
    }

    /// <summary>
    /// The scope is never disposed: each call opens a new one that lives as long as the provider.
    /// </summary>
    public static T Get<T>(this IServiceProvider provider) => provider.CreateScope().ServiceProvider.GetRequiredService<T>();
}
