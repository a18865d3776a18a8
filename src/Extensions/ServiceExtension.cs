/*
 * Wires the framework into a service collection at startup and then runs its startup work against
 * the built provider. AddFrame first checks an activation code against an app name and ends the
 * process if the check fails. It then registers scoped account, frame and trace services, plus
 * AutoMapper profiles and FluentValidation validators from every loaded assembly. Next it passes
 * each section of the static FrameOption to AddDatabase, AddCache, AddEventBus and AddCronTask,
 * and each of these returns early when its section is disabled. UseFrame, UseCronTask and
 * UseFrameDatabase read that same static FrameOption, so they see the options only after AddFrame
 * has stored them. UseCronTask adds the Quartz tables to the EF model, UseFrame migrates them for
 * persistent cron stores, and UseFrameDatabase rebuilds the database and seeds it when reset is
 * enabled.
 */
using AppAny.Quartz.EntityFrameworkCore.Migrations;
using AppAny.Quartz.EntityFrameworkCore.Migrations.PostgreSQL;
using AppAny.Quartz.EntityFrameworkCore.Migrations.SQLite;
using AppAny.Quartz.EntityFrameworkCore.Migrations.SqlServer;
using AutoMapper;
using Common.AspNetCore.Extensions;
using Common.EntityFramework.Extensions;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Account;
using Common.Frame.Dtos.Frame;
using Common.Frame.Entities.Account;
using Common.Frame.Entities.Frame;
using Common.Frame.Enums;
using Common.Frame.Enums.CronTask;
using Common.Frame.Interceptors;
using Common.Frame.Options;
using Common.Frame.Services.Account;
using Common.Frame.Services.Account.Interfaces;
using Common.Frame.Services.Cache;
using Common.Frame.Services.Cache.Interfaces;
using Common.Frame.Services.Frame;
using Common.Frame.Services.Frame.Interfaces;
using Common.Frame.Services.Trace;
using Common.Frame.Services.Trace.Interfaces;
using Common.NETCore;
using Common.NETCore.Helpers;
using Common.NETCore.Utility;
using Common.Service.Entities;
using Common.Service.Interceptors;
using DotNetCore.CAP;
using FluentValidation;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.SqlServer.Infrastructure.Internal;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using Cache = Common.Frame.Enums.Cache;
using CronTask = Common.Frame.Enums.CronTask;
using Database = Common.Frame.Enums.Database;

namespace Common.Frame.Extensions
{
    /// <summary>
    /// Static extension holder: all configuration shared between the registration and startup
    /// methods lives in the two static properties below, so there is one set of options per
    /// process.
    /// </summary>
    public static class ServiceExtension
    {
        /// <summary>
        /// Process-wide options. They start as a default FrameOption and are replaced only when
        /// AddFrame receives a setupAction. UseFrame, UseCronTask and UseFrameDatabase read this
        /// value, so calling them before AddFrame makes them see the defaults.
        /// </summary>
        public static FrameOption FrameOption { get; set; } = new FrameOption();
        /// <summary>
        /// Optional extra seeding hook. UseFrameDatabase calls it only on the reset path, after its
        /// own SaveChanges, passing the same provider and context. Null means no extra seeding.
        /// </summary>
        public static Action<IServiceProvider, FrameContext> InitDatabaseDataAction { get; set; }

        /// <summary>
        /// The configuration argument is used only to bind the Quartz section in AddCronTask.
        /// setupAction returns a whole new FrameOption rather than mutating the existing one.
        /// </summary>
        public static IServiceCollection AddFrame(this IServiceCollection services, IConfiguration configuration, string appName, string activationCode, Func<FrameOption> setupAction = null)
        {
            // Builds a throwaway provider only to get a logger before the container is finished.
            // Services resolved here are separate from the final application's instances, and the
            // provider is disposed when AddFrame returns.
            using var provider = services.BuildServiceProvider();
            // The logger category comes from the BaseEntity type, so these startup messages appear
            // under that category name.
            var logger = provider.GetRequiredService<ILogger<BaseEntity>>();
            // The app is validated before any framework service is registered, so a failing check
            // stops startup before the container is populated.
            var validateAppResult = License.ValidateApp(appName, activationCode);

            // Both lines reuse the same placeholder name. The first logs the Value returned by
            // validation and the second logs the raw activation code.
            logger.LogInformation("RequestCode: [{CarCode}]", validateAppResult.Value);
            logger.LogInformation("ActivationCode: [{CarCode}]", activationCode);

            // The expiry lookup only drives a warning and never blocks startup. A null result
            // skips the check entirely.
            var expireTimeResult = License.GetActivationCodeExpireTime(activationCode);
            if (expireTimeResult is not null)
            {
                // The difference is taken against local time. For example, an expiry 9 days away
                // gives 9 days, which is below 10 and logs the warning. An already expired code
                // gives a negative span, which also logs it.
                var timespan = expireTimeResult.Value - DateTime.Now;

                if (timespan < TimeSpan.FromDays(10))
                {
                    logger.LogWarning("The activation code expires in less than 10 days, please update it in time.");
                }
            }


            // Failed validation is handled after the expiry warning, so both messages can appear
            // before the process stops.
            if (!validateAppResult.Success)
            {
                logger.LogError(validateAppResult.Message);
                // Disposing the throwaway provider flushes the console logger before the process ends.
                provider.Dispose();
                // Ends the whole process with exit code 0, so the host sees a normal exit rather
                // than an exception.
                Environment.Exit(0);
            }

            // All framework services are scoped, so each request scope gets its own instance. They
            // are registered regardless of which option sections are enabled.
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

            // Only assemblies already loaded into the AppDomain at this moment are scanned, so
            // profiles or validators in assemblies loaded later are not found.
            services.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());
            services.AddValidatorsFromAssemblies(AppDomain.CurrentDomain.GetAssemblies());

            // Without a setupAction, the current static FrameOption stays in use: the default, or
            // whatever an earlier call stored.
            if (setupAction is not null)
            {
                FrameOption = setupAction.Invoke();
            }

            // Each helper reads only its own option section and returns the collection unchanged
            // when that section's IsEnable is false.
            AddDatabase(services, FrameOption.Database);
            AddCache(services, FrameOption.Cache);
            AddEventBus(services, FrameOption.EventBus);
            AddCronTask(services, FrameOption.CronTask, configuration);

            return services;
        }
        /// <summary>
        /// Startup counterpart to AddFrame. Call it once the container is built, because it needs a
        /// FrameContext and reads the static FrameOption set by AddFrame.
        /// </summary>
        public static IServiceProvider UseFrame(this IServiceProvider provider)
        {
            var context = provider.GetScopeService<FrameContext>();

            if (FrameOption.Database.IsEnable)
            {
                // 设置数据库同步模式为关闭
                // https://www.sqlite.org/pragma.html#pragma_synchronous
                if (FrameOption.Database.Provider == Database.Provider.Sqlite)
                {
                    // Runs on the connection of this one resolved context at startup.
                    context.Database.ExecuteSqlRaw("PRAGMA synchronous = OFF;");
                }
            }

            if (FrameOption.CronTask.IsEnable)
            {
                // The in-memory Quartz store keeps jobs in process, so no tables need creating.
                if (FrameOption.CronTask.Provider == CronTask.Provider.Memory)
                {

                }
                else if (FrameOption.CronTask.Provider == CronTask.Provider.SqlServer)
                {
                    // Applies FrameContext migrations. The Quartz tables reach the EF model
                    // through UseCronTask, so the cron store's schema is created by the
                    // application's own migrations.
                    context.Database.Migrate();
                }
                else if (FrameOption.CronTask.Provider == CronTask.Provider.PostgreSql)
                {
                    context.Database.Migrate();
                }
                else if (FrameOption.CronTask.Provider == CronTask.Provider.Sqlite)
                {
                    context.Database.Migrate();
                }
                else
                {
                    // A provider value outside the three persistent ones and Memory is rejected at
                    // startup rather than being silently ignored.
                    throw new ArgumentOutOfRangeException("Provider", Enum.GetName(FrameOption.CronTask.Provider));
                }
            }

            return provider;
        }

        /// <summary>
        /// Registers FrameContext with pooling. Pooled instances are reused across scopes, so the
        /// option lambda below builds shared settings rather than per-request state.
        /// </summary>
        internal static IServiceCollection AddDatabase(this IServiceCollection services, DatabaseOption option)
        {
            if (!option.IsEnable) return services;

            // Exactly one provider branch configures the context. An unknown provider throws when
            // the pool first builds its options, not at registration time.
            services.AddDbContextPool<FrameContext>(builder =>
            {
                if (option.Provider == Database.Provider.SqlServer)
                {
                    builder.UseSqlServer(option.ConnectionString, sqlServerBuilder =>
                    {
                        if (option.EnableSplitQuery)
                        {
                            // Split queries load each included collection with a separate SQL
                            // statement instead of one large join.
                            sqlServerBuilder.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery);
                        }
                    });
                }
                else if (option.Provider == Database.Provider.PostgreSql)
                {
                    // The Npgsql data source is built with dynamic JSON enabled, so JSON columns
                    // can map to arbitrary CLR types.
                    builder.UseNpgsql(new NpgsqlDataSourceBuilder(option.ConnectionString).EnableDynamicJson().Build(), npgsqlBuilder =>
                    {
                        if (option.EnableSplitQuery)
                        {
                            npgsqlBuilder.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery);
                        }
                    });
                }
                else if (option.Provider == Database.Provider.Sqlite)
                {
                    var stringBuilder = new SqliteConnectionStringBuilder(option.ConnectionString);
                    // A relative SQLite file is resolved against the app base directory. For
                    // example, "Data Source=frame.db" becomes BaseDirectory plus "frame.db". An
                    // absolute path is kept as is, because Path.Combine returns the second
                    // argument when it is rooted.
                    stringBuilder.DataSource = System.IO.Path.Combine(AppContext.BaseDirectory, stringBuilder.DataSource);

                    builder.UseSqlite(stringBuilder.ToString(), sqliteBuilder =>
                    {
                        if (option.EnableSplitQuery)
                        {
                            sqliteBuilder.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery);
                        }
                    });
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Provider", Enum.GetName(option.Provider));
                }

                // These three switches are applied after the provider branch, whichever provider
                // was chosen.
                builder.EnableSensitiveDataLogging(option.EnableSensitiveDataLogging);
                builder.EnableDetailedErrors(option.EnableDetailedErrors);
                builder.EnableThreadSafetyChecks(option.EnableChecks);

                // Every context gets an AuditInterceptor, and contexts also get a
                // DataAuditInterceptor only when data audit is enabled. New interceptor instances
                // are created each time the option lambda runs.
                builder.AddInterceptors(new AuditInterceptor());

                if (option.EnableDataAudit)
                {
                    builder.AddInterceptors(new DataAuditInterceptor());
                }
            });

            // Repository registration follows the context registration and is skipped along with
            // it when the database is disabled.
            services.AddEFRepository();

            return services;
        }

        /// <summary>
        /// Both branches register an IDistributedCache implementation: in-process memory or Redis.
        /// Consumers depend on the interface only.
        /// </summary>
        internal static IServiceCollection AddCache(this IServiceCollection services, CacheOption option)
        {
            if (!option.IsEnable) return services;

            if (option.Provider == Cache.Provider.Memory)
            {
                services.AddDistributedMemoryCache();
            }
            else if (option.Provider == Cache.Provider.Redis)
            {
                // The connection string is passed unchanged as the StackExchange.Redis
                // configuration string.
                services.AddStackExchangeRedisCache(x => x.Configuration = option.ConnectionString);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Provider", Enum.GetName(option.Provider));
            }

            return services;
        }

        /// <summary>
        /// Registers CAP only when the event bus is enabled. Transport and storage settings come
        /// from option through InitConfig.
        /// </summary>
        internal static IServiceCollection AddEventBus(this IServiceCollection services, EventBusOption option)
        {
            if (!option.IsEnable) return services;

            services.AddCap(x =>
            {
                x.InitConfig(option);

                // A null naming policy keeps message property names exactly as declared instead of
                // converting them to camelCase, so publishers and subscribers must agree on
                // casing.
                x.JsonSerializerOptions.PropertyNamingPolicy = null;
            });

            // Every loaded type assignable to ICapSubscribe is registered, so CAP can find
            // subscriber classes in any loaded assembly.
            services.RegisterAssemblyTypes(e => e.IsAssignableTo(typeof(ICapSubscribe)), AppDomain.CurrentDomain.GetAssemblies());

            return services;
        }

        /// <summary>
        /// Configures Quartz scheduling. The store is in memory or persistent depending on the
        /// provider, and persistent stores expect tables created through the EF model.
        /// </summary>
        internal static IServiceCollection AddCronTask(this IServiceCollection services, CronTaskOption option, IConfiguration configuration)
        {
            if (!option.IsEnable) return services;

            // Configure delegates run in registration order, so the two settings below override
            // any values bound from the configuration section.
            services.Configure<QuartzOptions>(configuration.GetSection("Frame:CronTask:Quartz"));
            services.Configure<QuartzOptions>(options =>
            {
                // When jobs or triggers already exist in a persistent store, scheduling them again
                // replaces the stored data instead of failing on duplicates.
                options.Scheduling.IgnoreDuplicates = true;
                options.Scheduling.OverWriteExistingData = true;
            });
            services.AddQuartz(q =>
            {
                // A fixed scheduler id, so every instance of the app uses the same id in the job
                // store.
                q.SchedulerId = "Frame";

                if (option.Provider == CronTask.Provider.Memory)
                {
                    q.UseInMemoryStore();
                }
                else
                {
                    // The connection string is checked only for persistent stores, because the
                    // in-memory branch never uses it.
                    Guard.NotNull(option.ConnectionString, "option.ConnectionString");

                    q.UsePersistentStore(o =>
                    {
                        // UseProperties makes Quartz keep JobDataMap values as strings. Schema
                        // validation is turned off because the tables come from the EF migrations
                        // rather than Quartz's own scripts.
                        o.UseProperties = true;
                        o.PerformSchemaValidation = false;

                        // https://github.com/quartznet/quartznet/blob/main/src/Quartz.Examples.Web/Startup.cs
                        o.UseSystemTextJsonSerializer();

                        if (option.Provider == CronTask.Provider.SqlServer)
                        {
                            o.UseSqlServer(option.ConnectionString);
                        }
                        else if (option.Provider == CronTask.Provider.PostgreSql)
                        {
                            // Appending the search path makes unqualified Quartz table names
                            // resolve in the quartz schema, which is where UseCronTask places
                            // them. For example, "Host=db;Database=app" becomes
                            // "Host=db;Database=app;Search Path=quartz".
                            o.UsePostgres(option.ConnectionString + ";Search Path=quartz");
                        }
                        else if (option.Provider == CronTask.Provider.Sqlite)
                        {
                            var stringBuilder = new SqliteConnectionStringBuilder(option.ConnectionString);
                            // Uses the same base-directory resolution as AddDatabase, so an equal
                            // relative connection string points both at the same SQLite file.
                            stringBuilder.DataSource = System.IO.Path.Combine(AppContext.BaseDirectory, stringBuilder.DataSource);
                            o.UseSQLite(stringBuilder.ToString());
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException("Provider", Enum.GetName(option.Provider));
                        }
                    });
                }
            });
            // The hosted service starts the scheduler with the host and stops it on shutdown.
            services.AddQuartzHostedService(opt =>
            {
                // 当HostService停止后是否等待工作完成，默认 false
                opt.WaitForJobsToComplete = true;
            });

            return services;
        }

        /// <summary>
        /// Adds Quartz table definitions to a FrameContext model. It returns without changes when
        /// cron tasks are disabled or in memory, so those setups get no Quartz tables.
        /// </summary>
        internal static void UseCronTask(ModelBuilder builder, FrameContext context)
        {
            if (!FrameOption.CronTask.IsEnable)
            {
                return;
            }

            if (FrameOption.CronTask.Provider == CronTask.Provider.Memory)
            {
                return;
            }

            builder.AddQuartz(q =>
            {
                if (FrameOption.CronTask.Provider == CronTask.Provider.SqlServer)
                {
                    // The prefix and schema decide the table names EF creates, and the store
                    // configured in AddCronTask must query those same names. For PostgreSQL the
                    // quartz schema matches the search path appended there, and SQLite takes no
                    // schema.
                    q.UseSqlServer("QRTZ_", "quartz");
                }
                else if (FrameOption.CronTask.Provider == CronTask.Provider.PostgreSql)
                {
                    q.UsePostgreSql("qrtz_", "quartz");
                }
                else if (FrameOption.CronTask.Provider == CronTask.Provider.Sqlite)
                {
                    q.UseSqlite("QRTZ_");
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Provider", Enum.GetName(FrameOption.CronTask.Provider));
                }
            });
        }

        /// <summary>
        /// Destructive reset-and-seed. When IsResetData is false it does nothing and returns null.
        /// Otherwise it drops the database, recreates it and inserts the base data, returning the
        /// scoped context it used.
        /// </summary>
        public static FrameContext UseFrameDatabase(this IServiceProvider provider)
        {
            if (!FrameOption.Database.IsResetData)
            {
                return null;
            }

            var context = provider.GetScopeService<FrameContext>();
            var mapper = provider.GetRequiredService<IMapper>();

            // EnsureDeleted drops every table, including Quartz data, and EnsureCreated builds the
            // schema straight from the current model without running migrations.
            context.Database.EnsureDeleted();
            context.Database.EnsureCreated();

            #region Account
            #region 添加用户
            // One system user. Its password is passed through SecurityHelper.HashSHA256 before
            // being stored, and its Gender value matches an item of the UserGender dictionary
            // seeded below.
            var userDtos = new List<UserDto>
            {
                new()
                {
                    // The fixed Id lets the user-organisation link below refer to this user
                    // without a database round trip.
                    Id = "Admin",
                    Username = "Admin",
                    Password = SecurityHelper.HashSHA256("123456"),
                    Name = "管理",
                    Nick = "管理",
                    Gender = "Unknown",
                    Birthday = new DateTime(1988, 8, 8),
                    Phone = "00000000000",
                    Mail = "admin@mail.example",
                    Avatar = "",
                    IsOnline = false,
                    IsSystem = true
                }
            };
            // Entities are only tracked here. Nothing is written until the single SaveChanges at
            // the end.
            var userEntities = mapper.Map<List<UserEntity>>(userDtos);
            context.AddRange(userEntities);
            #endregion

            #region 添加组织
            var orgDtos = new List<OrgDto>
            {
                new()
                {
                    // The root organisation has a fixed Id. The Default child takes its parent Id
                    // from this entry, found by Code.
                    Id = "Root",
                    Code = "Root",
                    Name = "组织"
                }
            };
            // The Default organisation sets no Id here, so its Id is whatever OrgDto gives it. The
            // link below reads that DTO value, so the link holds only if mapping copies Id
            // unchanged.
            orgDtos.Add(new()
            {
                ParentId = orgDtos.First(e => e.Code == "Root").Id,
                Code = "Default",
                Name = "默认"
            });
            var orgEntities = mapper.Map<List<OrgEntity>>(orgDtos);
            context.AddRange(orgEntities);
            #endregion

            #region 添加用户组织
            var userOrgDtos = new List<UserOrgDto>
            {
                new()
                {
                    // Looks up both ends by Username and Code. First throws if either entry is
                    // missing from its list.
                    UserId = userDtos.First(e => e.Username == "Admin").Id,
                    OrgId = orgDtos.First(e => e.Code == "Default").Id
                }
            };
            var userOrgEntities = mapper.Map<List<UserOrgEntity>>(userOrgDtos);
            context.AddRange(userOrgEntities);
            #endregion

            #region 添加权限
            // Builds a 13-node menu tree: Root, then the Account, Frame and Trace groups, then
            // their pages. SortNumber orders siblings and restarts at 1 under each parent.
            var permissionDtos = new List<PermissionDto>
            {
                new()
                {
                    Id = "Root",
                    Type = "Menu",
                    Code = "Root",
                    Name = "权限",
                    Icon = "",
                    Method = "Get",
                    Target = "/",
                    SortNumber = 0,
                }
            };
            // The literal "Root" works as ParentId because it equals the root permission's fixed
            // Id.
            permissionDtos.Add(new()
            {
                ParentId = "Root",
                Type = "Menu",
                Code = "Account",
                Name = "系统权限",
                Icon = "fa-fw fa-solid fa-shield-alt",
                Method = "Get",
                Target = "/Account",
                SortNumber = 1,
            });
            // Each child finds its parent by Code in the list being built, so the parent must be
            // added first or First throws InvalidOperationException.
            permissionDtos.Add(new()
            {
                ParentId = permissionDtos.First(e => e.Code == "Account").Id,
                Type = "Menu",
                Code = "AccountUser",
                Name = "用户管理",
                Icon = "fa-fw fa-solid fa-caret-right",
                Method = "Get",
                Target = "/Account/User/Index",
                SortNumber = 1,
            });
            permissionDtos.Add(new()
            {
                ParentId = permissionDtos.First(e => e.Code == "Account").Id,
                Type = "Menu",
                Code = "AccountRole",
                Name = "角色管理",
                Icon = "fa-fw fa-solid fa-caret-right",
                Method = "Get",
                Target = "/Account/Role/Index",
                SortNumber = 2,
            });
            permissionDtos.Add(new()
            {
                ParentId = permissionDtos.First(e => e.Code == "Account").Id,
                Type = "Menu",
                Code = "AccountOrg",
                Name = "组织管理",
                Icon = "fa-fw fa-solid fa-caret-right",
                Method = "Get",
                Target = "/Account/Org/Index",
                SortNumber = 3,
            });
            permissionDtos.Add(new()
            {
                ParentId = permissionDtos.First(e => e.Code == "Account").Id,
                Type = "Menu",
                Code = "AccountPermission",
                Name = "权限管理",
                Icon = "fa-fw fa-solid fa-caret-right",
                Method = "Get",
                Target = "/Account/Permission/Index",
                SortNumber = 4,
            });
            permissionDtos.Add(new()
            {
                ParentId = "Root",
                Type = "Menu",
                Code = "Frame",
                Name = "系统管理",
                Icon = "fa-fw fa-solid fa-cogs",
                Method = "Get",
                Target = "/Frame",
                SortNumber = 2,
            });
            permissionDtos.Add(new()
            {
                ParentId = permissionDtos.First(e => e.Code == "Frame").Id,
                Type = "Menu",
                Code = "FrameNotice",
                Name = "系统通知",
                Icon = "fa-fw fa-solid fa-caret-right",
                Method = "Get",
                Target = "/Frame/Notice/Index",
                SortNumber = 1,
            });
            permissionDtos.Add(new()
            {
                ParentId = permissionDtos.First(e => e.Code == "Frame").Id,
                Type = "Menu",
                Code = "FrameConfig",
                Name = "配置管理",
                Icon = "fa-fw fa-solid fa-caret-right",
                Method = "Get",
                Target = "/Frame/Config/Index",
                SortNumber = 2,
            });
            permissionDtos.Add(new()
            {
                ParentId = permissionDtos.First(e => e.Code == "Frame").Id,
                Type = "Menu",
                Code = "FrameDict",
                Name = "字典管理",
                Icon = "fa-fw fa-solid fa-caret-right",
                Method = "Get",
                Target = "/Frame/Dict/Index",
                SortNumber = 3,
            });
            permissionDtos.Add(new()
            {
                ParentId = "Root",
                Type = "Menu",
                Code = "Trace",
                Name = "系统日志",
                Icon = "fa-fw fa-solid fa-book",
                Method = "Get",
                Target = "/Trace",
                SortNumber = 3,
            });
            permissionDtos.Add(new()
            {
                ParentId = permissionDtos.First(e => e.Code == "Trace").Id,
                Type = "Menu",
                Code = "TraceUserAction",
                Name = "用户日志",
                Icon = "fa-fw fa-solid fa-caret-right",
                Method = "Get",
                Target = "/Trace/UserAction/Index",
                SortNumber = 1,
            });
            permissionDtos.Add(new()
            {
                ParentId = permissionDtos.First(e => e.Code == "Trace").Id,
                Type = "Menu",
                Code = "TraceDataAudit",
                Name = "数据日志",
                Icon = "fa-fw fa-solid fa-caret-right",
                Method = "Get",
                Target = "/Trace/DataAudit/Index",
                SortNumber = 2,
            });
            // The parent-child links rest on DTO Ids, so they survive only if the mapper keeps
            // each Id.
            var permissionEntities = mapper.Map<List<PermissionEntity>>(permissionDtos);
            context.AddRange(permissionEntities);
            #endregion
            #endregion

            #region Frame
            #region 添加字典及子项
            // Seven dictionaries whose Codes are referenced by the items below. Their Ids are not
            // set here and come from DictDto itself.
            var dictDtos = new List<DictDto>
            {
                new()
                {
                    Code = "UserGender",
                    Name = "用户性别"
                },
                new()
                {
                    Code = "PermissionType",
                    Name = "权限类型"
                },
                new()
                {
                    Code = "PermissionMethod",
                    Name = "权限方法"
                },
                new()
                {
                    Code = "NoticeType",
                    Name = "通知类型"
                },
                new()
                {
                    Code = "NoticeLevel",
                    Name = "通知等级"
                },
                new()
                {
                    Code = "NoticeTarget",
                    Name = "通知目标"
                },
                new()
                {
                    Code = "NoticeState",
                    Name = "通知状态"
                },
            };
            var dictItemDtos = new List<DictItemDto>
            {
                new()
                {
                    // Each item finds its dictionary by Code. The 18 items include the Menu, Get
                    // and Unknown codes used by the permission and user seeds above.
                    DictId = dictDtos.First(e => e.Code == "UserGender").Id,
                    Code = "Unknown",
                    Name = "未知",
                    SortNumber = 1
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "UserGender").Id,
                    Code = "Male",
                    Name = "男",
                    SortNumber = 2
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "UserGender").Id,
                    Code = "Female",
                    Name = "女",
                    SortNumber = 3
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "PermissionType").Id,
                    Code = "Menu",
                    Name = "菜单",
                    SortNumber = 1
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "PermissionType").Id,
                    Code = "Button",
                    Name = "按钮",
                    SortNumber = 2
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "PermissionMethod").Id,
                    Code = "Get",
                    Name = "Get",
                    SortNumber = 1
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "PermissionMethod").Id,
                    Code = "Post",
                    Name = "Post",
                    SortNumber = 2
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "PermissionMethod").Id,
                    Code = "Put",
                    Name = "Put",
                    SortNumber = 3
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "PermissionMethod").Id,
                    Code = "Delete",
                    Name = "Delete",
                    SortNumber = 4
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "NoticeType").Id,
                    Code = "Default",
                    Name = "默认",
                    SortNumber = 1
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "NoticeLevel").Id,
                    Code = "High",
                    Name = "高",
                    SortNumber = 1
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "NoticeLevel").Id,
                    Code = "Medium",
                    Name = "中",
                    SortNumber = 2
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "NoticeLevel").Id,
                    Code = "Low",
                    Name = "低",
                    SortNumber = 3
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "NoticeTarget").Id,
                    Code = "All",
                    Name = "全部",
                    SortNumber = 1,
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "NoticeTarget").Id,
                    Code = "Range",
                    Name = "范围",
                    SortNumber = 2,
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "NoticeState").Id,
                    Code = "Created",
                    Name = "创建",
                    SortNumber = 1,
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "NoticeState").Id,
                    Code = "Published",
                    Name = "发布",
                    SortNumber = 2,
                },
                new()
                {
                    DictId = dictDtos.First(e => e.Code == "NoticeState").Id,
                    Code = "Revoked",
                    Name = "撤回",
                    SortNumber = 3,
                },
            };

            // Dictionaries are added before their items. EF orders inserts by foreign keys in any
            // case when it saves.
            var dictEntities = mapper.Map<List<DictEntity>>(dictDtos);
            context.AddRange(dictEntities);

            var dictItemEntities = mapper.Map<List<DictItemEntity>>(dictItemDtos);
            context.AddRange(dictItemEntities);
            #endregion
            #endregion

            // One SaveChanges writes all seed data. With EF's default transaction, a failure
            // leaves none of it committed.
            context.SaveChanges();

            // Runs after the base data is saved. The hook gets the same context, so any rows it
            // adds need their own SaveChanges.
            InitDatabaseDataAction?.Invoke(provider, context);

            // The returned context belongs to the scope GetScopeService created, so the caller
            // should not keep it beyond startup.
            return context;
        }
    }
}
