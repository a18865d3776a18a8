/*
 * Serves permission data for a user and shapes it into trees or flat id lists. Each per-user query
 * first looks the user up by id. A user flagged IsSystem gets every permission with no enable
 * checks. Anyone else gets only enabled permissions reached through their enabled roles, and only
 * while the user itself is enabled. Tree building and descendant collection load the permissions
 * once, then recurse over that list in memory, so the recursion runs no further queries.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Common.EntityFramework.Extensions;
using Common.EntityFramework.Services.Interfaces;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Account;
using Common.Frame.Entities.Account;
using Common.Frame.Models.Account;
using Common.Frame.Services.Account.Interfaces;
using Common.Service.Service;
using FluentValidation;
using Microsoft.EntityFrameworkCore;

namespace Common.Frame.Services.Account;

public class PermissionService(
    IRepository<FrameContext, PermissionEntity> repository,
    IMapper mapper,
    IValidator<PermissionDto> validator)
    : AuditService<FrameContext, PermissionEntity, PermissionDto>(repository, mapper, validator), IPermissionService
{
    /// <summary>
    /// Overrides the base lookup so Parent is loaded eagerly with the entity before mapping.
    /// </summary>
    public override PermissionDto? FirstOrDefault(string keyValue)
    {
        PermissionEntity? entity = Repository.Set().Where(e => e.Id == keyValue).Include(e => e.Parent)
            .FirstOrDefault();
        PermissionDto? dto = Mapper.Map<PermissionDto>(entity);
        return dto;
    }

    public override async Task<PermissionDto?> FirstOrDefaultAsync(string keyValue)
    {
        PermissionEntity? entity = await Repository.Set().Where(e => e.Id == keyValue).Include(e => e.Parent)
            .FirstOrDefaultAsync();
        PermissionDto? dto = Mapper.Map<PermissionDto>(entity);
        return dto;
    }

    public List<PermissionDto> GetListByUserId(string userId)
    {
        // An unknown userId makes Find return null, so isSystem falls to false and the role path
        // runs; that path finds no matching user and returns an empty list.
        bool isSystem = Repository.DbContext.Set<UserEntity>().Find(userId)?.IsSystem ?? false;
        if (isSystem)
        {
            // ProjectTo turns the mapping into part of the database query, whereas the async twin
            // loads whole entities and maps them afterwards.
            List<PermissionDto> result = Repository.Set().OrderBy(e => e.SortNumber)
                .ProjectTo<PermissionDto>(Mapper.ConfigurationProvider).ToList();
            return result;
        }
        else
        {
            // Distinct keeps a permission granted by two of the user's roles to one entry.
            List<PermissionDto> result = Repository.DbContext.Set<UserEntity>().Where(e => e.IsEnable)
                .Where(e => e.Id == userId).SelectMany(e => e.UserRoles).Select(e => e.Role).Where(e => e.IsEnable)
                .SelectMany(e => e.RolePermissions).Select(e => e.Permission).Where(e => e.IsEnable).Distinct()
                .OrderBy(e => e.SortNumber).ProjectTo<PermissionDto>(Mapper.ConfigurationProvider).ToList();
            return result;
        }
    }

    public async Task<List<PermissionDto>> GetListByUserIdAsync(string userId)
    {
        bool isSystem = (await Repository.DbContext.Set<UserEntity>().FindAsync(userId))?.IsSystem ?? false;
        if (isSystem)
        {
            List<PermissionEntity> permissionEntities =
                await Repository.Set().OrderBy(e => e.SortNumber).ToListAsync();
            List<PermissionDto> permissionDtos = Mapper.Map<List<PermissionDto>>(permissionEntities);
            return permissionDtos;
        }
        else
        {
            List<PermissionEntity> permissionEntities = await Repository.DbContext.Set<UserEntity>()
                .Where(e => e.IsEnable).Where(e => e.Id == userId).SelectMany(e => e.UserRoles).Select(e => e.Role)
                .Where(e => e.IsEnable)
                .SelectMany(e => e.RolePermissions).Select(e => e.Permission).Where(e => e.IsEnable).Distinct()
                .OrderBy(e => e.SortNumber).ToListAsync();
            List<PermissionDto> permissionDtos = Mapper.Map<List<PermissionDto>>(permissionEntities);
            return permissionDtos;
        }
    }

    /// <summary>
    /// A permission is placed at the top of the tree when its ParentId equals parentId, "Root" by
    /// default; passing another id returns only the subtree below that permission, without the
    /// permission itself.
    /// </summary>
    public List<Models.Account.Permission> GetTreeByUserId(string userId, string parentId = "Root")
    {
        List<PermissionDto> dtos = GetListByUserId(userId);
        List<Models.Account.Permission> result = GetTreeByParentId(dtos, parentId);
        return result;
    }

    public async Task<List<Models.Account.Permission>> GetTreeByUserIdAsync(string userId, string parentId = "Root")
    {
        List<PermissionDto> dtos = await GetListByUserIdAsync(userId);
        List<Models.Account.Permission> result = GetTreeByParentId(dtos, parentId);
        return result;
    }

    private List<Models.Account.Permission> GetTreeByParentId(List<PermissionDto> permissions, string parentId)
    {
        // Each level scans the whole list, so n permissions cost about n squared comparisons.
        // ParentId links must not form a cycle, since the recursion follows them with no visited
        // set.
        IEnumerable<Models.Account.Permission> children = permissions.Where(e => e.ParentId == parentId).Select(e =>
        {
            // The subtree is built first so IsParent and Children can be set from its count; a
            // leaf gets an empty list rather than null.
            List<Models.Account.Permission> subTree = GetTreeByParentId(permissions, e.Id).ToList();
            return new Models.Account.Permission
            {
                Data = e,
                Id = e.Id,
                Code = e.Code,
                Name = e.Name,
                Icon = e.Icon,
                Target = e.Target,
                Enable = e.IsEnable,
                Open = true,
                Checked = false,
                IsParent = subTree.Count > 0,
                Children = subTree.Count > 0 ? subTree : []
            };
        });
        return children.ToList();
    }

    /// <summary>
    /// For an input id A with child B and grandchild C, the result is C, B, A. Overlapping subtrees
    /// or repeated input ids give repeated ids, since nothing removes duplicates.
    /// </summary>
    public List<string> GetChildrenIds(List<string> keyValues)
    {
        List<PermissionDto> dtos = ToList(e => true);
        List<string> permissionIds = keyValues.SelectMany(e => GetChildrenIdsByParentId(dtos, e)).ToList();
        return permissionIds;
    }

    public async Task<List<string>> GetChildrenIdsAsync(List<string> keyValues)
    {
        List<PermissionDto> dtos = await ToListAsync(e => true);
        List<string> result = keyValues.SelectMany(e => GetChildrenIdsByParentId(dtos, e)).ToList();
        return result;
    }

    /// <summary>
    /// Post-order: all descendants are yielded before the parent, and parentId itself is always
    /// yielded last, even when no permission has that id.
    /// </summary>
    private IEnumerable<string> GetChildrenIdsByParentId(List<PermissionDto> permissions, string parentId)
    {
        IEnumerable<PermissionDto> children = permissions.Where(e => e.ParentId == parentId);
        foreach (PermissionDto child in children)
            foreach (string id in GetChildrenIdsByParentId(permissions, child.Id))
                yield return id;
        yield return parentId;
    }

    public async Task<List<PermissionDto>> GetTargetAsync(string userId, string target)
    {
        bool isSystem = (await Repository.DbContext.Set<UserEntity>().FindAsync(userId))?.IsSystem ?? false;
        if (isSystem)
        {
            // Unlike the list methods, neither branch here orders by SortNumber.
            List<PermissionDto> result = await Repository.Set().Where(e => e.Target == target)
                .ProjectTo<PermissionDto>(Mapper.ConfigurationProvider).ToListAsync();
            return result;
        }
        else
        {
            // The Target filter sits inside the role chain before Distinct, so a permission
            // granted by several roles comes back once.
            List<PermissionDto> result = await Repository.DbContext.Set<UserEntity>().Where(e => e.IsEnable)
                .Where(e => e.Id == userId).SelectMany(e => e.UserRoles).Select(e => e.Role).Where(e => e.IsEnable)
                .SelectMany(e => e.RolePermissions).Select(e => e.Permission).Where(e => e.IsEnable)
                .Where(e => e.Target == target).Distinct()
                .ProjectTo<PermissionDto>(Mapper.ConfigurationProvider).ToListAsync();
            return result;
        }
    }

    /// <summary>
    /// Applies the same filters as GetTargetAsync but answers with AnyAsync, so nothing is loaded
    /// or mapped. A system user passes whenever any permission has this Target, enabled or not.
    /// </summary>
    public async Task<bool> CheckTargetAsync(string userId, string target)
    {
        bool isSystem = (await Repository.DbContext.Set<UserEntity>().FindAsync(userId))?.IsSystem ?? false;
        if (isSystem)
        {
            bool result = await Repository.Set().AnyAsync(e => e.Target == target);
            return result;
        }
        else
        {
            bool result = await Repository.DbContext.Set<UserEntity>().Where(e => e.IsEnable)
                .Where(e => e.Id == userId).SelectMany(e => e.UserRoles).Select(e => e.Role)
                .Where(e => e.IsEnable)
                .SelectMany(e => e.RolePermissions).Select(e => e.Permission).Where(e => e.IsEnable)
                .AnyAsync(e => e.Target == target);
            return result;
        }
    }
}
