/*
 * Checks that IDataService reads go through the distributed cache, on the in-memory cache and on
 * Redis. Start builds a started Frame on a fresh SQLite file with the chosen cache. It returns a
 * context for direct writes, the data service and a random key prefix, so Redis entries from other
 * runs or cases cannot collide. Each test reads, changes rows behind the cache and reads again,
 * telling cached results from fresh ones by whether the changes show.
 */
using Common.Frame.Contexts;
using Common.Frame.Dtos.Frame;
using Common.Frame.Entities.Frame;
using Common.Frame.Services.Cache.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Common.Frame.Tests;

/// <summary>
/// Reads through the distributed cache, on the memory cache and on Redis.
/// </summary>
public class CacheTests
{
    /// <summary>
    /// Target for GetConfigToDto: SiteName matches a config key, while Missing matches none and is
    /// expected to stay null.
    /// </summary>
    public class SiteSettings
    {
        public string SiteName { get; set; }
        public string Missing { get; set; }
    }

    private static (FrameContext, IDataService, string) Start(Enums.Cache.Provider cache)
    {
        var option = Frame.Sqlite();
        option.Cache = new() { IsEnable = true, Provider = cache, ConnectionString = Frame.Redis };
        var provider = Frame.Start(option);
        return (provider.Get<FrameContext>(), provider.Get<IDataService>(), Guid.NewGuid().ToString("N"));
    }

    public static TheoryData<Enums.Cache.Provider> Caches => [Enums.Cache.Provider.Memory, Enums.Cache.Provider.Redis];

    [Theory]
    [MemberData(nameof(Caches))]
    public async Task Reads_ComeFromTheCacheOnceStored_MissingRecordsAreNotCached(Enums.Cache.Provider cache)
    {
        var (context, data, key) = Start(cache);
        context.Configs.Add(new() { Key = "SiteName", Value = "Back office" });
        context.SaveChanges();

        // Four seeded dictionaries have codes starting with Notice, and the first read under each
        // key stores that count.
        Assert.Equal(4, data.GetToList<DictDto, DictEntity>(key + "list", e => e.Code.StartsWith("Notice")).Count);
        Assert.Equal(4, (await data.GetToListAsync<DictDto, DictEntity>(key + "list-async", e => e.Code.StartsWith("Notice"))).Count);

        // Theme does not exist yet. The second round of reads shows these null results were not
        // cached.
        Assert.Null(data.GetFirstOrDefault<ConfigDto, ConfigEntity>(key + "one", e => e.Key == "Theme"));
        Assert.Null(await data.GetFirstOrDefaultAsync<ConfigDto, ConfigEntity>(key + "one-async", e => e.Key == "Theme"));
        Assert.Equal("SiteName", data.GetFirstOrDefault<ConfigDto, ConfigEntity>(key + "site", e => e.Key == "SiteName").Key);
        Assert.Null(data.GetConfigToValue(key + "value", "Theme"));

        // After this block there is a fifth Notice dictionary and a Theme config, and SiteName has
        // been renamed by ExecuteUpdate directly in the database.
        context.Dicts.Add(new() { Code = "NoticeExtra" });
        context.Configs.Add(new() { Key = "Theme", Value = "Dark" });
        context.SaveChanges();
        context.Configs.Where(e => e.Key == "SiteName").ExecuteUpdate(s => s.SetProperty(e => e.Value, "Renamed"));

        // Still four: both lists come from the cache.
        Assert.Equal(4, data.GetToList<DictDto, DictEntity>(key + "list", e => e.Code.StartsWith("Notice")).Count);
        Assert.Equal(4, (await data.GetToListAsync<DictDto, DictEntity>(key + "list-async", e => e.Code.StartsWith("Notice"))).Count);
        // Theme is found now because the earlier misses were not stored.
        Assert.Equal("Dark", data.GetFirstOrDefault<ConfigDto, ConfigEntity>(key + "one", e => e.Key == "Theme").Value);
        Assert.Equal("Dark", (await data.GetFirstOrDefaultAsync<ConfigDto, ConfigEntity>(key + "one-async", e => e.Key == "Theme")).Value);
        // Still the old value, because the entity was cached under key + "site" before the rename.
        Assert.Equal("Back office", data.GetFirstOrDefault<ConfigDto, ConfigEntity>(key + "site", e => e.Key == "SiteName").Value);
        Assert.Equal("Dark", data.GetConfigToValue(key + "value", "Theme"));
        // A key not read before, so the rename shows.
        Assert.Equal("Renamed", await data.GetConfigToValueAsync(key + "value-async", "SiteName"));

        context.Configs.Where(e => e.Key == "Theme").ExecuteUpdate(s => s.SetProperty(e => e.Value, "Light"));
        // The async read reuses the key the sync read filled and returns the cached Dark, so both
        // variants share one entry per key.
        Assert.Equal("Dark", await data.GetConfigToValueAsync(key + "value", "Theme"));
    }

    [Theory]
    [MemberData(nameof(Caches))]
    public async Task ConfigToDto_FillsPropertiesByKey_AndIsCachedEvenWhenEmpty(Enums.Cache.Provider cache)
    {
        var (context, data, key) = Start(cache);

        // With no configs the DTO still comes back, with null properties. This empty result is
        // cached, so the SiteName added next does not show under the same key.
        var empty = data.GetConfigToDto<SiteSettings>(key);
        Assert.Null(empty.SiteName);

        context.Configs.Add(new() { Key = "SiteName", Value = "Back office" });
        context.SaveChanges();
        Assert.Null(data.GetConfigToDto<SiteSettings>(key).SiteName);

        // A new key reads fresh. Missing stays null because no config bears that name.
        var settings = await data.GetConfigToDtoAsync<SiteSettings>(key + "async");
        Assert.Equal(("Back office", null), (settings.SiteName, settings.Missing));
    }
}
