/*
 * Runs the user, role, organisation and permission services against the database that
 * Frame.Start() brings up, after the constructor adds its own orgs, users, roles and memberships.
 * Each test asserts the rows a write reports, the order of ids or codes a read returns, and what
 * an enabled flag excludes. Two tests read back after a write: one after a replace, one after a
 * failed write.
 */
using System.Text.RegularExpressions;
using Common.Frame.Contexts;
using Common.Frame.Entities.Account;
using Common.Frame.Services.Account.Interfaces;
using Common.Service.Pager.Models;
using Microsoft.EntityFrameworkCore;

namespace Common.Frame.Tests;

/// <summary>
/// Users, roles, organisations and permissions on the seeded SQLite database, with Bob (disabled)
/// in the Sales org under Default, Carol (enabled) holding the enabled role Editor and the disabled
/// role Viewer.
/// </summary>
public class AccountTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so Frame.Start() and the seeding in
    /// the constructor run again before every test.
    /// </summary>
    private readonly IServiceProvider provider = Frame.Start();
    private readonly IUserService users;
    private readonly IRoleService roles;
    private readonly IOrgService orgs;
    private readonly IPermissionService permissions;
    private readonly string sales;

    public AccountTests()
    {
        (users, roles, orgs, permissions) = (provider.Get<IUserService>(), provider.Get<IRoleService>(), provider.Get<IOrgService>(), provider.Get<IPermissionService>());
        var context = provider.Get<FrameContext>();
        // Sales is linked to Default by key, looked up through the org service, while Team is
        // linked to Sales by navigation, so EF Core fills in Team's parent key when it saves both
        // in the same call.
        var salesOrg = new OrgEntity { Code = "Sales", ParentId = orgs.FirstOrDefault(e => e.Code == "Default").Id };
        // Carol's memberships are set from the role side and Bob's from the user side. After this
        // save, Bob and Carol are the two members of Editor that the role tests start from.
        context.AddRange(
            salesOrg,
            new OrgEntity { Code = "Team", Parent = salesOrg },
            new UserEntity { Id = "Bob", Username = "Bob", IsEnable = false, UserOrgs = [new() { Org = salesOrg }], UserRoles = [new() { RoleId = "Editor" }] },
            new UserEntity { Id = "Carol", Username = "Carol" },
            new RoleEntity { Id = "Editor", UserRoles = [new() { UserId = "Carol" }] },
            new RoleEntity { Id = "Viewer", IsEnable = false, UserRoles = [new() { UserId = "Carol" }] });
        context.SaveChanges();
        sales = salesOrg.Id;
    }

    /// <summary>
    /// Maps a seeded permission code to its Id, so the assertions can name permissions by code.
    /// </summary>
    private string Permission(string code) => permissions.FirstOrDefault(e => e.Code == code).Id;

    [Fact]
    public async Task UserPages_FilterByOrgBelowRoot_AndSelectKeepsEnabledUsers()
    {
        // Both "Root" and a blank org id leave the list unfiltered and count all three users
        // (Admin, Bob, Carol). The Sales id narrows the list to Bob alone.
        Assert.Equal(3, (await users.ToPageAsync("Root", new Page())).Total);
        Assert.Equal(3, (await users.ToPageAsync(" ", new Page())).Total);
        Assert.Equal("Bob", Assert.Single((await users.ToPageAsync(sales, new Page())).Items).Id);

        // Only Admin and Carol are enabled, so Total is 2. Page 2 of size 1 holds a single user,
        // and that user is not Bob.
        var enabled = await users.SelectGetPageAsync(new Page { PageNumber = 2, PageSize = 1 });
        Assert.Equal(2, enabled.Total);
        Assert.DoesNotContain(enabled.Items, e => e.Id == "Bob");
        Assert.Single(enabled.Items);
    }

    [Fact]
    public async Task Username_LookUpAndExists_IgnoreCase()
    {
        // Username look-up ignores case in both the get and the exists calls. An unknown name
        // gives null or false.
        Assert.Equal("Admin", users.GetEntityByUsername("aDMIN").Id);
        Assert.Equal("Admin", (await users.GetEntityByUsernameAsync("ADMIN")).Id);
        Assert.Null(users.GetEntityByUsername("Nobody"));
        Assert.True(users.ExistUsername("admin"));
        Assert.True(await users.ExistUsernameAsync("CAROL"));
        Assert.False(await users.ExistUsernameAsync("Nobody"));
    }

    [Fact]
    public async Task Password_ChangesGivenIds_ReturnsRowsChanged()
    {
        // The return value is the number of rows changed. Ids with no user add nothing, so three
        // ids with one unknown give 2, and an empty list gives 0.
        Assert.Equal(1, await users.PasswordAsync("Admin", "one"));
        Assert.Equal(0, await users.PasswordAsync("Nobody", "one"));
        Assert.Equal(2, await users.PasswordAsync(["Bob", "Carol", "Nobody"], "two"));
        Assert.Equal(0, await users.PasswordAsync([], "three"));
        // Ordered by Id (Admin, Bob, Carol), the first call left "one" and the list call left
        // "two" on the other two users.
        Assert.Equal(["one", "two", "two"], users.ToList(e => true).OrderBy(e => e.Id).Select(e => e.Password));
    }

    [Fact]
    public void Claims_CarryTheIdentity()
    {
        var claims = users.ToClaims(users.FirstOrDefault("Admin")).ToDictionary(e => e.Type, e => e.Value);

        Assert.Equal(("Admin", "Admin", "管理", "True"), (claims["Id"], claims["Username"], claims["Name"], claims["IsSystem"]));
        // Time must have the shape yyyy/MM/dd HH:mm:ss, with a slash between the date parts.
        Assert.Matches(new Regex(@"^\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}$"), claims["Time"]);
    }

    [Fact]
    public async Task RoleUsers_AddSkipsMembers_DeleteAndReplace_ReturnRowsWritten()
    {
        // Carol is already a member of Editor, so only Admin is inserted and 1 row is reported.
        Assert.Equal(1, await roles.UserAddAsync("Editor", ["Carol", "Admin"]));
        Assert.Equal(["Admin", "Bob", "Carol"], (await roles.UserGetPageAsync("Editor", new Page())).Items.Select(e => e.Id).Order());
        Assert.Equal(1, await roles.UserDeleteAsync("Editor", ["Admin", "Nobody"]));
        // After Admin is deleted again, Editor holds Bob and Carol. Replacing the members with
        // Admin alone deletes those 2 rows and inserts 1, giving 3.
        Assert.Equal(3, await roles.UserUpdateAsync("Editor", ["Admin"]));
        Assert.Equal("Admin", Assert.Single((await roles.UserGetPageAsync("Editor", new Page())).Items).Id);
    }

    [Fact]
    public async Task RoleWrite_RollsBackOnFailure()
    {
        // An unknown user id makes the save fail. Afterwards Editor still has its 2 members, so
        // the deletes of the replace were not kept. The next add also writes exactly 1 row, so
        // nothing staged by the failed call is saved with it.
        await Assert.ThrowsAsync<DbUpdateException>(() => roles.UserUpdateAsync("Editor", ["Nobody"]));

        Assert.Equal(2, (await roles.UserGetPageAsync("Editor", new Page())).Total);
        Assert.Equal(1, await roles.UserAddAsync("Editor", ["Admin"]));
    }

    [Fact]
    public async Task RolePermissions_Replace_AndTreeChecksTheRolesOwn()
    {
        // Editor starts with no permissions here, so the replace writes 2 rows. The later replace
        // with Frame deletes those 2 and inserts 1, giving 3.
        Assert.Equal(2, await roles.PermissionUpdateAsync("Editor", [Permission("Account"), Permission("AccountRole")]));
        Assert.Equal(["Account", "AccountRole"], roles.PermissionGetDto("Editor").Select(e => e.Code).Order());

        var tree = await roles.PermissionGetTreeAsync("Editor");
        // The tree lists the top-level permissions in this order. Checked marks only what the role
        // holds: Account at the top, and the second of Account's four children (AccountRole).
        Assert.Equal(["Account", "Frame", "Trace"], tree.Select(e => e.Code));
        Assert.Equal([true, false, false], tree.Select(e => e.Checked));
        Assert.Equal([false, true, false, false], tree[0].Children.Select(e => e.Checked));
        // With Account as the parent id, the leaf entries begin with AccountUser and then
        // AccountRole.
        Assert.Equal(["AccountUser", "AccountRole"], roles.PermissionGetTree("Editor", Permission("Account")).Where(e => !e.IsParent).Select(e => e.Code).Take(2));

        Assert.Equal(3, await roles.PermissionUpdateAsync("Editor", [Permission("Frame")]));
        Assert.Equal("Frame", Assert.Single(await roles.PermissionGetDtoAsync("Editor")).Code);
    }

    [Fact]
    public async Task Org_GetWithParent_TreeFromRoot_ChildrenIdsDescendantsFirst()
    {
        // Looking an org up by id also loads its Parent.
        Assert.Equal("Default", (await orgs.FirstOrDefaultAsync(sales)).Parent.Code);

        var tree = orgs.GetTree();
        Assert.Equal("Default", Assert.Single(tree).Code);
        Assert.Equal("Team", Assert.Single(Assert.Single(tree[0].Children).Children).Code);
        Assert.True(tree[0].Children[0].IsParent);

        var team = orgs.FirstOrDefault(e => e.Code == "Team").Id;
        // Descendants come first, deepest first, with the given id last: Team, then Sales, then
        // Default. An id with no org comes back as itself.
        Assert.Equal([team, sales, tree[0].Id], await orgs.GetChildrenIdsAsync([tree[0].Id]));
        Assert.Equal(["Nobody"], orgs.GetChildrenIds(["Nobody"]));
    }

    [Fact]
    public async Task OrgUsers_AddSkipsMembers_DeleteAndReplace()
    {
        // Bob is already in Sales, so adding Bob and Carol writes only Carol. Replacing the
        // members with an empty list then removes Carol, the 1 row left.
        Assert.Equal(1, await orgs.UserAddAsync(sales, ["Bob", "Carol"]));
        Assert.Equal(1, await orgs.UserDeleteAsync(sales, ["Bob"]));
        Assert.Equal("Carol", Assert.Single((await orgs.UserGetPageAsync(sales, new Page())).Items).Id);
        Assert.Equal(1, await orgs.UserUpdateAsync(sales, []));
        Assert.Equal(0, (await orgs.UserGetPageAsync(sales, new Page())).Total);
    }

    [Fact]
    public async Task PermissionsByUser_SystemGetsAll_OthersThroughEnabledRolesAndPermissions()
    {
        var context = provider.Get<FrameContext>();
        // Carol reaches Account and AccountUser through Editor, and AccountRole through Editor
        // after the second save. She also reaches Frame through the disabled Viewer, and Account a
        // second time through Author.
        context.AddRange(
            new RolePermissionEntity { RoleId = "Editor", PermissionId = Permission("Account") },
            new RolePermissionEntity { RoleId = "Editor", PermissionId = Permission("AccountUser") },
            new RolePermissionEntity { RoleId = "Viewer", PermissionId = Permission("Frame") },
            new RoleEntity { Id = "Author", UserRoles = [new() { UserId = "Carol" }], RolePermissions = [new() { PermissionId = Permission("Account") }] });
        context.SaveChanges();
        // ExecuteUpdate runs directly in the database and disables AccountUser itself. Editor's
        // link to it is not removed.
        context.Permissions.Where(e => e.Code == "AccountUser").ExecuteUpdate(s => s.SetProperty(e => e.IsEnable, false));
        context.RolePermissions.Add(new() { RoleId = "Editor", PermissionId = Permission("AccountRole") });
        context.SaveChanges();

        // Admin is a system user and gets all 13 permissions whatever its roles. Carol gets
        // Account once, though two roles grant it, and AccountRole. AccountUser is dropped because
        // it is disabled, and Frame because Viewer is disabled. Bob is an Editor member but is
        // disabled, so he gets none.
        Assert.Equal(13, permissions.GetListByUserId("Admin").Count);
        Assert.Equal(13, (await permissions.GetListByUserIdAsync("Admin")).Count);
        Assert.Equal(["Account", "AccountRole"], permissions.GetListByUserId("Carol").Select(e => e.Code));
        Assert.Equal(["Account", "AccountRole"], (await permissions.GetListByUserIdAsync("Carol")).Select(e => e.Code));
        Assert.Empty(permissions.GetListByUserId("Bob"));

        var tree = await permissions.GetTreeByUserIdAsync("Carol");
        Assert.Equal("AccountRole", Assert.Single(Assert.Single(tree).Children).Code);
        Assert.Equal(3, permissions.GetTreeByUserId("Admin").Count);

        // A path is matched to permissions: "/Account/Role/Index" gives AccountRole, "/Account"
        // gives one entry, and "/Frame" gives nothing for Carol. Admin is allowed the AccountUser
        // path and gets one Frame entry.
        Assert.Equal("AccountRole", Assert.Single(await permissions.GetTargetAsync("Carol", "/Account/Role/Index")).Code);
        Assert.Single(await permissions.GetTargetAsync("Carol", "/Account"));
        Assert.Empty(await permissions.GetTargetAsync("Carol", "/Frame"));
        Assert.False(await permissions.CheckTargetAsync("Carol", "/Account/User/Index"));
        Assert.True(await permissions.CheckTargetAsync("Carol", "/Account"));
        Assert.True(await permissions.CheckTargetAsync("Admin", "/Account/User/Index"));
        Assert.Single(await permissions.GetTargetAsync("Admin", "/Frame"));
    }

    [Fact]
    public async Task Permission_GetWithParent_ChildrenIdsDescendantsFirst()
    {
        Assert.Equal("Account", permissions.FirstOrDefault(Permission("AccountUser")).Parent.Code);
        // Trace's parent is Root, a permission above the top-level entries that the trees above do
        // not list.
        Assert.Equal("Root", (await permissions.FirstOrDefaultAsync(Permission("Trace"))).Parent.Code);

        var ids = await permissions.GetChildrenIdsAsync([Permission("Trace")]);
        // The order between the two Trace children is not fixed, so they are compared after
        // sorting. Trace itself comes last.
        Assert.Equal(new[] { Permission("TraceUserAction"), Permission("TraceDataAudit") }.Order(), ids[..2].Order());
        Assert.Equal(Permission("Trace"), ids[^1]);
        // "Root" is used as an id here, and the 13 ids include the given id itself, as with the
        // org ids.
        Assert.Equal(13, permissions.GetChildrenIds(["Root"]).Count);
    }
}
