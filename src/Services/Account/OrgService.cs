/*
 * Manages organisation records and their user links on top of the generic audited service. Tree
 * building and descendant lookup load every organisation once, then recurse over that in-memory
 * list by matching ParentId to Id. The user-link methods each wrap their changes in one repository
 * transaction that is committed on success and rolled back and rethrown on any exception.
 */
using System.Linq.Expressions;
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
using AutoMapper;
using AutoMapper.QueryableExtensions;
using FluentValidation;
using Microsoft.EntityFrameworkCore;

namespace Common.Frame.Services.Account;

/// <summary>
/// 系统机构服务
/// </summary>
public class OrgService : AuditService<FrameContext,OrgEntity,OrgDto>, IOrgService
{

    /// <summary>
    /// 系统机构服务
    /// </summary>
    public OrgService(IRepository<FrameContext,OrgEntity> repository, IMapper mapper, IValidator<OrgDto> validator) : base(repository, mapper, validator)
    {
    }

    /// <summary>
    /// 根据主键查找
    /// </summary>
    /// <param name="keyValue">主键值</param>
    /// <returns>Dto实体，失败为null</returns>
    public override OrgDto? FirstOrDefault(string keyValue)
    {
        // Include loads the Parent navigation with the row so the mapper has it available; when no
        // row matches, the result is null.
        var entity = Repository.Set().Where(e=>e.Id == keyValue).Include(e=>e.Parent).FirstOrDefault();
        var dto = Mapper.Map<OrgDto?>(entity);
        return dto;
    }

    /// <summary>
    /// 根据主键查找
    /// </summary>
    /// <param name="keyValue">主键值</param>
    /// <returns>Dto实体，失败为null</returns>
    public override async Task<OrgDto?> FirstOrDefaultAsync(string keyValue)
    {
        // Same query as the synchronous version, run asynchronously, with Parent loaded alongside
        // the row.
        var entity = await Repository.Set().Where(e=>e.Id == keyValue).Include(e=>e.Parent).FirstOrDefaultAsync();
        var dto = Mapper.Map<OrgDto?>(entity);
        return dto;
    }

    /// <summary>
    /// 构建机构树
    /// </summary>
    /// <param name="parentId">从这个父分类开始获取树数据</param>
    public List<Org> GetTree(string parentId = "Root")
    {
        // The whole organisation table is read in one call; the tree is then built in memory, not
        // by further queries.
        var orgs = ToList(e=>true);
        return GetTreeByParentId(orgs, parentId);
    }

    /// <summary>
    /// 构建机构树
    /// </summary>
    /// <param name="parentId">从这个父分类开始获取树数据</param>
    public async Task<List<Org>> GetTreeAsync(string parentId = "Root")
    {
        var dtos = await ToListAsync(e=>true);
        var result = GetTreeByParentId(dtos, parentId);
        return result;
    }

    /// <summary>
    /// Returns nodes whose ParentId equals parentId, each with its subtree built first. For
    /// example, A under Root with B and C under A gives [A] with children [B, C], where B and C
    /// have IsParent false and empty Children. An unknown parentId gives an empty list.
    /// </summary>
    private List<Org> GetTreeByParentId(List<OrgDto> orgs, string parentId)
    {
        // The tree-view flags are fixed: every node starts expanded (Open) and unchecked.
        var value = orgs.Where(e => e.ParentId == parentId).Select(e =>
        {
            var children = GetTreeByParentId(orgs, e.Id).ToList();
            return new Org()
            {
                Data = e,
                Id = e.Id,
                Code = e.Code,
                Name = e.Name,
                Enable = e.IsEnable,
                Open = true,
                Checked = false,
                IsParent = children.Count > 0,
                Children = children.Count > 0 ? children : []
            };
        });
        return [.. value];
    }

    /// <summary>
    /// 获取所有子项的主键
    /// </summary>
    /// <param name="keyValues">主键列表</param>
    public List<string> GetChildrenIds(List<string> keyValues)
    {
        var dtos = ToList(e=>true);
        // Results for each key are concatenated without removing duplicates, so passing both a
        // node and one of its descendants repeats the descendant's subtree ids.
        var result = keyValues.SelectMany(e => GetChildrenIdsByParentId(dtos, e)).ToList();
        return result;
    }

    /// <summary>
    /// 获取所有子项的主键
    /// </summary>
    /// <param name="keyValues">主键列表</param>
    public async Task<List<string>> GetChildrenIdsAsync(List<string> keyValues)
    {
        var dtos = await ToListAsync(e=>true);
        var result = keyValues.SelectMany(e => GetChildrenIdsByParentId(dtos, e)).ToList();
        return result;
    }

    /// <summary>
    /// Walks depth-first and yields descendants before the node itself. For example, with A above B
    /// above C, an input of A yields C, B, A.
    /// </summary>
    private IEnumerable<string> GetChildrenIdsByParentId(List<OrgDto> orgs, string parentId)
    {
        var children = orgs.Where(e => e.ParentId == parentId);
        foreach (var child in children)
        {
            foreach (var id in GetChildrenIdsByParentId(orgs, child.Id)) { yield return id; }
        }
        // The starting id is always yielded, even when it has no children or matches no
        // organisation.
        yield return parentId;
    }

    /// <summary>
    /// 查找用户
    /// </summary>
    /// <param name="keyValue">机构主键</param>
    /// <param name="page">分页对象</param>
    public async Task<IPage<UserDto>> UserGetPageAsync(string keyValue, Page page)
    {
        // Navigates from the organisation through its UserOrgs links to each User. ProjectTo
        // builds UserDto in the query itself, and AsNoTracking keeps the results out of the change
        // tracker.
        var q = Repository.Set().AsNoTracking()
            .Where(e => e.Id == keyValue).SelectMany(e => e.UserOrgs).Select(e => e.User)
            .ProjectTo<UserDto>(Mapper.ConfigurationProvider);
        // Paging is applied to the projected query, so only the requested page is read.
        var model = await q.ToPageAsync(page);
        return model;
    }

    /// <summary>
    /// 添加用户
    /// </summary>
    /// <param name="keyValue">机构主键</param>
    /// <param name="userIds">用户主键列表</param>
    public async Task<int> UserAddAsync(string keyValue, List<string> userIds)
    {
        try
        {
            await Repository.BeginAsync();
            // Loads the org's current links so ids that are already linked can be skipped.
            var anyEntities = await Repository.GetRepository<UserOrgEntity>().ToListAsync(e => e.OrgId == keyValue);
            var addEntities = userIds.Select(e => new UserOrgEntity() { OrgId = keyValue, UserId = e })
                                     .Where(e1 => !anyEntities.Any(e2 => e2.UserId == e1.UserId)).ToList();
            await Repository.GetRepository<UserOrgEntity>().AddAsync(addEntities);
            // The returned count is whatever CommitAsync reports; ids that were already linked add
            // nothing.
            return await Repository.CommitAsync();
        }
        catch
        {
            await Repository.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// 删除用户
    /// </summary>
    /// <param name="keyValue">机构主键</param>
    /// <param name="userIds">用户主键列表</param>
    public async Task<int> UserDeleteAsync(string keyValue, List<string> userIds)
    {
        try
        {
            await Repository.BeginAsync();
            var anyEntities = await Repository.GetRepository<UserOrgEntity>().ToListAsync(e => e.OrgId == keyValue);
            // Only links that exist for this org are removed; ids that are not linked are ignored.
            var delEntities = anyEntities.Where(e1 => userIds.Any(e2 => e2 == e1.UserId)).ToList();
            await Repository.GetRepository<UserOrgEntity>().DeleteAsync(delEntities);
            return await Repository.CommitAsync();
        }
        catch
        {
            await Repository.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// 更新用户
    /// </summary>
    /// <param name="keyValue">机构主键</param>
    /// <param name="userIds">用户主键列表</param>
    public async Task<int> UserUpdateAsync(string keyValue, List<string> userIds)
    {
        try
        {
            await Repository.BeginAsync();
            // Replaces the whole membership: every existing link is deleted, then one link is
            // added per id. An empty list leaves the org with no users.
            await Repository.GetRepository<UserOrgEntity>().DeleteAsync(e => e.OrgId == keyValue);
            await Repository.GetRepository<UserOrgEntity>().AddAsync(userIds.Select(e => new UserOrgEntity()
            {
                UserId = e,
                OrgId = keyValue,
            }).ToList());
            // Because the delete and add run in one transaction, a failure in either step rolls
            // both back instead of leaving the org emptied.
            return await Repository.CommitAsync();
        }
        catch
        {
            await Repository.RollbackAsync();
            throw;
        }
    }
}
