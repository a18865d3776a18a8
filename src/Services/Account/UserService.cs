/*
 * Provides user queries and updates on top of a generic audited service base: paged listing
 * filtered by organisation or enabled flag, username lookup and existence checks that ignore case,
 * password overwrite for one or many ids, and turning a user record into an identity object and
 * claims. The listing methods project entities to UserDto through the AutoMapper configuration
 * before filtering, so their filters run against DTO members. ToClaims builds on ToUserIdentity,
 * which stamps the current local time.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Common.AspNetCore.Helpers;
using Common.AspNetCore.Models;
using Common.EntityFramework.Extensions;
using Common.EntityFramework.Services.Interfaces;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Account;
using Common.Frame.Entities.Account;
using Common.Frame.Services.Account.Interfaces;
using Common.NETCore.Extensions;
using Common.Service.Pager;
using Common.Service.Pager.Models;
using Common.Service.Service;
using FluentValidation;
using System.Security.Claims;

namespace Common.Frame.Services.Account;

/// <summary>
/// The repository, mapper and validator go straight to the base class; methods here use them
/// through Repository, Mapper and base helpers such as FirstOrDefault, Any and UpdateAsync.
/// </summary>
public class UserService(IRepository<FrameContext, UserEntity> repository, IMapper mapper, IValidator<UserDto> validator) : AuditService<FrameContext, UserEntity, UserDto>(repository, mapper, validator), IUserService
{
    /// <summary>
    /// 获取组织机构下用户列表
    /// </summary>
    /// <param name="orgId"></param>
    /// <param name="page"></param>
    /// <returns></returns>
    public async Task<IPage<UserDto>> ToPageAsync(string orgId, Page page)
    {
        // The organisation filter applies only when orgId is non-blank and not the literal "Root".
        // For example, orgId "Root" or "" pages over every user, while "A1" keeps only users whose
        // Orgs contain an entry with Id "A1".
        var result = await Repository.Set().ProjectTo<UserDto>(Mapper.ConfigurationProvider).WhereIf(e1 => e1.Orgs.Any(e2 => e2.Id == orgId), !string.IsNullOrWhiteSpace(orgId) && orgId != "Root").ToPageAsync(page);

        return result;
    }

    /// <summary>
    /// 查询数据列表
    /// </summary>
    /// <param name="page"></param>
    /// <returns></returns>
    public async Task<IPage<UserDto>> SelectGetPageAsync(Page page)
    {
        // Only enabled users are listed, with no organisation filter, so disabled users never
        // appear here.
        var result = await Repository.Set().ProjectTo<UserDto>(Mapper.ConfigurationProvider).Where(e => e.IsEnable).ToPageAsync(page);

        return result;
    }

    /// <summary>
    /// 根据登录名获取数据实体
    /// </summary>
    /// <param name="username"></param>
    /// <returns></returns>
    public UserDto? GetEntityByUsername(string username)
    {
        // Both sides are upper-cased, so "admin" finds a stored "Admin"; the same comparison is
        // used by every username method here.
        var result = FirstOrDefault(e => e.Username.ToUpper() == username.ToUpper());

        return result;
    }

    /// <summary>
    /// 根据登录名获取数据实体
    /// </summary>
    /// <param name="username"></param>
    /// <returns></returns>
    public async Task<UserDto?> GetEntityByUsernameAsync(string username)
    {
        var result = await FirstOrDefaultAsync(e => e.Username.ToUpper() == username.ToUpper());

        return result;
    }

    /// <summary>
    /// 验证登录名是否存在
    /// </summary>
    /// <param name="username"></param>
    /// <returns></returns>
    public bool ExistUsername(string username)
    {
        // Uses the same comparison that ignores case as the lookups, so an existence check and a
        // lookup agree on the same input.
        var result = Any(e => e.Username.ToUpper() == username.ToUpper());

        return result;
    }

    /// <summary>
    /// 验证登录名是否存在
    /// </summary>
    /// <param name="username"></param>
    /// <returns></returns>
    public async Task<bool> ExistUsernameAsync(string username)
    {
        var result = await AnyAsync(e => e.Username.ToUpper() == username.ToUpper());

        return result;
    }

    /// <summary>
    /// 更新密码
    /// </summary>
    /// <param name="keyValue"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    public async Task<int> PasswordAsync(string keyValue, string password)
    {
        // The password is written exactly as passed; no hashing happens here, so callers must
        // supply the value to be stored.
        var result = await UpdateAsync(e => e.Id == keyValue, (e => e.Password, password));

        return result;
    }

    /// <summary>
    /// 更新密码
    /// </summary>
    /// <param name="keyValues"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    public async Task<int> PasswordAsync(List<string> keyValues, string password)
    {
        // Every id in keyValues gets the same password; an empty list matches no rows.
        var result = await UpdateAsync(e => keyValues.Contains(e.Id), (e => e.Password, password));

        return result;
    }

    /// <summary>
    /// 将UserDto转换为UserIdentity
    /// </summary>
    /// <param name="userDto"></param>
    /// <returns></returns>
    public UserIdentity ToUserIdentity(UserDto userDto)
    {
        // Time records the local clock at conversion, formatted as year/month/day and 24-hour
        // time.
        var result = new UserIdentity
        {
            Id = userDto.Id,
            Username = userDto.Username,
            Name = userDto.Name,
            IsSystem = userDto.IsSystem,
            Time = DateTime.Now.ToDateTimeString("yyyy/MM/dd HH:mm:ss"),
        };

        return result;
    }

    /// <summary>
    /// 将UserDto转换为Claims
    /// </summary>
    /// <param name="userDto"></param>
    /// <returns></returns>
    public List<Claim> ToClaims(UserDto userDto)
    {
        var userIdentity = ToUserIdentity(userDto);

        // Each call stamps a fresh Time through ToUserIdentity before IdentityHelper turns the
        // identity into claims.
        var result = IdentityHelper.ToClaims(userIdentity);

        return result;
    }
}
