/*
 * Manages a role's links to users and permissions, and builds the permission tree shown for one
 * role. Reads go from the role set through its UserRoles or RolePermissions collections and are
 * projected straight into DTOs by the AutoMapper configuration. Each write method opens a
 * transaction on Repository, changes the link rows, and commits; on any exception it rolls back
 * and rethrows. PermissionGetTree and PermissionGetTreeAsync load every permission plus the role's
 * own permissions, then hand both lists to a recursive builder that marks which nodes the role
 * holds.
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
using Common.Service.Pager;
using Common.Service.Pager.Models;
using Common.Service.Service;
using FluentValidation;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Common.Frame.Services.Account;

/// <summary>
/// Repository, Mapper and the validator are passed to the AuditService base, which exposes the
/// Repository and Mapper members used below.
/// </summary>
public class RoleService(IRepository<FrameContext, RoleEntity> repository, IMapper mapper, IValidator<RoleDto> validator) : AuditService<FrameContext, RoleEntity, RoleDto>(repository, mapper, validator), IRoleService
{
    public async Task<IPage<UserDto>> UserGetPageAsync(string keyValue, Page page)
    {
        // Walks role to UserRoles to User and projects to UserDto inside the query, so paging runs
        // in the database; an unknown keyValue matches no rows.
        var model = await Repository.Set()
            .AsNoTracking()
            .Where(e => e.Id == keyValue)
            .SelectMany(e => e.UserRoles)
            .Select(e => e.User)
            .ProjectTo<UserDto>(Mapper.ConfigurationProvider)
            .ToPageAsync(page);
        return model;
    }

    public async Task<int> UserAddAsync(string keyValue, List<string> userIds)
    {
        try
        {
            await Repository.BeginAsync();

            // Loads the role's current links so users already attached are not added again.
            var anyEntities = await Repository.GetRepository<UserRoleEntity>()
                .ToListAsync(e => e.RoleId == keyValue);
            // Example: the role has users A and B and userIds is [B, C]; only a link for C is
            // built. Duplicates are checked only against stored rows, not within userIds itself.
            var addEntities = userIds.Select(e => new UserRoleEntity
            {
                RoleId = keyValue,
                UserId = e
            }).Where(e1 => !anyEntities.Any(e2 => e2.UserId == e1.UserId)).ToList();

            await Repository.GetRepository<UserRoleEntity>()
                .AddAsync(addEntities);

            // An empty result still reaches CommitAsync, and its return value is what the caller
            // gets.
            return await Repository.CommitAsync();
        }
        catch
        {
            await Repository.RollbackAsync();
            throw;
        }
    }

    public async Task<int> UserDeleteAsync(string keyValue, List<string> userIds)
    {
        try
        {
            await Repository.BeginAsync();

            var anyEntities = await Repository.GetRepository<UserRoleEntity>()
                .ToListAsync(e => e.RoleId == keyValue);
            // Keeps only stored links whose UserId appears in userIds; ids that are not linked to
            // the role are ignored.
            var delEntities = anyEntities.Where(e1 => userIds.Any(e2 => e2 == e1.UserId))
                .ToList();

            await Repository.GetRepository<UserRoleEntity>()
                .DeleteAsync(delEntities);

            return await Repository.CommitAsync();
        }
        catch
        {
            await Repository.RollbackAsync();
            throw;
        }
    }

    public async Task<int> UserUpdateAsync(string keyValue, List<string> userIds)
    {
        try
        {
            await Repository.BeginAsync();

            // Deleting every link first and then adding one per id makes the role's links match
            // userIds; an empty list leaves the role with no users.
            await Repository.GetRepository<UserRoleEntity>()
                .DeleteAsync(e => e.RoleId == keyValue);

            await Repository.GetRepository<UserRoleEntity>()
                .AddAsync(userIds.Select(e => new UserRoleEntity
                {
                    UserId = e,
                    RoleId = keyValue
                }).ToList());

            return await Repository.CommitAsync();
        }
        catch
        {
            await Repository.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Only ids of permissions already linked to the role are returned; an unknown role gives an
    /// empty list.
    /// </summary>
    public List<PermissionDto> PermissionGetDto(string keyValue)
    {
        var rolePermissionDtos = Repository.Set()
            .Where(e => e.Id == keyValue)
            .SelectMany(e => e.RolePermissions)
            .Select(e => e.Permission)
            .ProjectTo<PermissionDto>(Mapper.ConfigurationProvider)
            .ToList();
        return rolePermissionDtos;
    }

    public async Task<List<PermissionDto>> PermissionGetDtoAsync(string keyValue)
    {
        var rolePermissionDtos = await Repository.Set()
            .Where(e => e.Id == keyValue)
            .SelectMany(e => e.RolePermissions)
            .Select(e => e.Permission)
            .ProjectTo<PermissionDto>(Mapper.ConfigurationProvider)
            .ToListAsync();
        return rolePermissionDtos;
    }

    public List<Permission> PermissionGetTree(string keyValue, string parentId = "Root")
    {
        // 菜单全集
        var permissionDtos = Repository.DbContext.Set<PermissionEntity>()
            .ProjectTo<PermissionDto>(Mapper.ConfigurationProvider)
            .OrderBy(e => e.SortNumber)
            .ToList();

        // 角色已有菜单
        var rolePermissionDtos = Repository.Set()
            .Where(e => e.Id == keyValue)
            .SelectMany(e => e.RolePermissions)
            .Select(e => e.Permission)
            .ProjectTo<PermissionDto>(Mapper.ConfigurationProvider)
            .ToList();

        // The full list is ordered by SortNumber, and Where keeps that order, so siblings at every
        // level come out sorted.
        var result = GetTreeCheckedByParentId(permissionDtos, parentId, rolePermissionDtos);
        return result;
    }

    public async Task<List<Permission>> PermissionGetTreeAsync(string keyValue, string parentId = "Root")
    {
        // 菜单全集
        var permissionDtos = await Repository.DbContext.Set<PermissionEntity>()
            .ProjectTo<PermissionDto>(Mapper.ConfigurationProvider)
            .OrderBy(e => e.SortNumber)
            .ToListAsync();

        // 角色已有菜单
        var rolePermissionDtos = await Repository.Set()
            .Where(e => e.Id == keyValue)
            .SelectMany(e => e.RolePermissions)
            .Select(e => e.Permission)
            .ProjectTo<PermissionDto>(Mapper.ConfigurationProvider)
            .ToListAsync();

        var result = GetTreeCheckedByParentId(permissionDtos, parentId, rolePermissionDtos);
        return result;
    }

    private List<Permission> GetTreeCheckedByParentId(List<PermissionDto> permissionDtos, string parentId, List<PermissionDto> rolePermissionDtos)
    {
        // Each call scans the full list for direct children of parentId and recurses on each
        // match. Example: P1 has ParentId "Root" and P2 has ParentId P1, and the role holds only
        // P2. The result is P1 with Checked false and IsParent true, and P2 under it with Checked
        // true. A parent is not checked just because a child is.
        var permissions = permissionDtos.Where(e => e.ParentId == parentId)
            .Select(e =>
            {
                var children = GetTreeCheckedByParentId(permissionDtos, e.Id, rolePermissionDtos)
                    .ToList();
                return new Permission
                {
                    Data = e,
                    Id = e.Id,
                    Code = e.Code,
                    Name = e.Name,
                    Icon = e.Icon,
                    Target = e.Target,
                    Enable = e.IsEnable,
                    Open = true,
                    Checked = rolePermissionDtos.Any(rp => rp.Id == e.Id),
                    IsParent = children.Count > 0,
                    Children = children.Count > 0 ? children : [],
                };
            });
        return permissions.ToList();
    }

    public async Task<int> PermissionUpdateAsync(string keyValue, List<string> permissionIds)
    {
        try
        {
            await Repository.BeginAsync();

            // Removes all of the role's permission links before the new ones are added, so the
            // role ends up with exactly permissionIds; this uses the synchronous Delete and Add
            // inside the same transaction.
            Repository.GetRepository<RolePermissionEntity>()
                .Delete(e => e.RoleId == keyValue);

            Repository.GetRepository<RolePermissionEntity>()
                .Add(permissionIds.Select(e => new RolePermissionEntity
                {
                    RoleId = keyValue,
                    PermissionId = e
                }).ToList());

            return await Repository.CommitAsync();
        }
        catch
        {
            await Repository.RollbackAsync();
            throw;
        }
    }
}
