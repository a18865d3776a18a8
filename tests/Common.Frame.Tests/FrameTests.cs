/*
 * Exercises the config, dictionary item and notice services against a freshly seeded SQLite
 * database. xUnit creates a new class instance per test, so the field initializer starts a
 * separate Frame for each test and no test sees another's rows. Each test writes rows directly
 * through FrameContext and reads them back through the service interfaces.
 */
using AutoMapper;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Frame;
using Common.Frame.Entities.Frame;
using Common.Frame.Services.Frame.Interfaces;
using Common.Service.Pager.Models;
using Microsoft.EntityFrameworkCore;

namespace Common.Frame.Tests;

/// <summary>
/// Config, dictionaries and notices on the seeded SQLite database.
/// </summary>
public class FrameTests
{
    private readonly IServiceProvider provider = Frame.Start();

    [Fact]
    public async Task Config_LookUpAndExistsByKey_IgnoreCase()
    {
        var context = provider.Get<FrameContext>();
        context.Configs.Add(new() { Key = "SiteName", Value = "Back office" });
        context.SaveChanges();
        var configs = provider.Get<IConfigService>();

        // The key is stored as SiteName, and lookups in three different casings must all match it.
        Assert.Equal("Back office", configs.FirstOrDefaultByKey("SITENAME").Value);
        Assert.Equal("Back office", (await configs.FirstOrDefaultByKeyAsync("sitename")).Value);
        Assert.Null(configs.FirstOrDefaultByKey("Other"));
        Assert.True(configs.AnyKey("siteName"));
        Assert.True(await configs.AnyKeyAsync("SITENAME"));
        Assert.False(await configs.AnyKeyAsync("Other"));
    }

    [Fact]
    public async Task DictItems_PagedPerDictionary_ListedInSortOrder_WithTheirDictionary()
    {
        // Id of the seeded UserGender dictionary, whose three seeded items are joined here by
        // Other.
        var gender = (await provider.Get<IDictService>().FirstOrDefaultAsync(e => e.Code == "UserGender")).Id;
        var context = provider.Get<FrameContext>();
        // SortNumber 0 puts Other ahead of the seeded items, giving the order Other, Unknown,
        // Male, Female.
        context.DictItems.Add(new() { DictId = gender, Code = "Other", SortNumber = 0 });
        context.SaveChanges();
        var items = provider.Get<IDictItemService>();

        // A page of size 3 over four items: Total counts every match, while Items holds only the
        // first three.
        var page = await items.ToPageAsync(gender, new Page { PageSize = 3 });
        Assert.Equal(4, page.Total);
        Assert.Equal(3, page.Items.Count);
        Assert.All(page.Items, e => Assert.Equal("UserGender", e.Dict.Code));

        Assert.Equal(["Other", "Unknown", "Male", "Female"], items.ToList(e => e.DictId == gender).Select(e => e.Code));
        // Filtering through the Dict navigation must give the same ordered list as filtering by
        // DictId.
        Assert.Equal(["Other", "Unknown", "Male", "Female"], (await items.ToListAsync(e => e.Dict.Code == "UserGender")).Select(e => e.Code));
        Assert.Equal("UserGender", items.FirstOrDefault(e => e.Code == "Other").Dict.Code);
        Assert.Equal("PermissionMethod", (await items.FirstOrDefaultAsync(e => e.Code == "Delete")).Dict.Code);
        // 18 seeded items across all dictionaries plus the one added here.
        Assert.Equal(18 + 1, items.ToList(e => true).Count);
    }

    [Fact]
    public async Task Notice_LookUp_AndUsersNoticeMapsToNoticeSummary()
    {
        var context = provider.Get<FrameContext>();
        var notice = new NoticeEntity { Title = "Upgrade", PublishTime = new DateTime(2026, 1, 2), CreateBy = "Admin" };
        // Adding only the user notice also inserts the new NoticeEntity through the navigation,
        // which gives notice its Id.
        context.UserNotices.Add(new() { UserId = "Admin", Notice = notice, IsRead = true });
        context.SaveChanges();
        var notices = provider.Get<INoticeService>();

        var dto = await notices.FirstOrDefaultAsync(notice.Id);
        // The notice's creator is expected to resolve to the seeded Admin user.
        Assert.Equal(("Upgrade", "Admin"), (dto.Title, dto.User.Username));
        Assert.Single(notices.ToList(e => e.Title == "Upgrade"));

        // A new context, so Include loads the notice from the database rather than from a tracked
        // graph.
        var userNotice = provider.Get<FrameContext>().UserNotices.Include(e => e.Notice).Single();
        var summary = provider.Get<IMapper>().Map<NoticeDto>(userNotice);
        // Mapping a user notice is expected to carry its notice's fields plus its own IsRead.
        Assert.Equal((notice.Id, "Upgrade", new DateTime(2026, 1, 2), "Admin", true), (summary.Id, summary.Title, summary.PublishTime, summary.CreateBy, summary.IsRead));
    }
}
