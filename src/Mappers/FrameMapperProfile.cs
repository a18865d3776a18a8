/*
 * Defines AutoMapper conversions between the frame's account, role, organization, permission,
 * configuration, dictionary, notice, audit and user-action entities and their DTOs, all registered
 * in the profile constructor. Most pairs map both ways through ReverseMap. Where a DTO maps back
 * to an entity, navigation and join properties are ignored, so mapping a DTO leaves those members
 * unset on the entity.
 */
using AutoMapper;

using Common.Frame.Dtos.Account;
using Common.Frame.Dtos.Frame;
using Common.Frame.Dtos.Trace;
using Common.Frame.Entities.Account;
using Common.Frame.Entities.Frame;
using Common.Frame.Entities.Trace;

namespace Common.Frame.Mappers;


public class FrameMapperProfile : Profile
{
    public FrameMapperProfile()
    {
        // Lets a null source collection map to null instead of an empty collection.
        AllowNullCollections = true;
        //用户
        CreateMap<UserEntity, UserDto>()
               .ForMember(d => d.Roles, o => o.MapFrom(p => p.UserRoles.Select(e => e.Role)))
               .ForMember(d => d.Orgs, o => o.MapFrom(p => p.UserOrgs.Select(e => e.Org)));
        // UserRoles and UserOrgs are ignored, so the Roles and Orgs on a DTO are never turned into
        // join entities by this map.
        CreateMap<UserDto, UserEntity>()
                .ForMember(d => d.UserRoles, o => o.Ignore())
                .ForMember(d => d.UserOrgs, o => o.Ignore());


        //角色
        CreateMap<RoleEntity, RoleDto>().ReverseMap();
        //组织架构
        CreateMap<OrgEntity, OrgDto>();
        // Parent is left unset, so mapping a DTO never builds a parent organization object.
        CreateMap<OrgDto, OrgEntity>()
               .ForMember(d => d.Parent, o => o.Ignore());
        //权限
        CreateMap<PermissionEntity, PermissionDto>();
        CreateMap<PermissionDto, PermissionEntity>()
               .ForMember(d => d.Parent, o => o.Ignore());
        CreateMap<UserRoleEntity, UserRoleDto>().ReverseMap();
        CreateMap<UserOrgEntity, UserOrgDto>().ReverseMap();
        CreateMap<RolePermissionEntity, RolePermissionDto>().ReverseMap();
        /*******************基础Frame插件配置Start*******************/
        //基础配置
        CreateMap<ConfigEntity, ConfigDto>().ReverseMap();
        //字典
        CreateMap<DictEntity, DictDto>().ReverseMap();
        //字典子项
        CreateMap<DictItemEntity, DictItemDto>();
        CreateMap<DictItemDto, DictItemEntity>()
            .ForMember(d => d.Dict, o => o.Ignore());
        //消息通知
        CreateMap<NoticeEntity, NoticeDto>();
        CreateMap<NoticeDto, NoticeEntity>()
            .ForMember(d => d.User, o => o.Ignore())
            .ForMember(d => d.UserNotices, o => o.Ignore());
        CreateMap<UserNoticeEntity, UserNoticeDto>().ReverseMap();
        // Flattens a user-notice link into a NoticeDto. Id, Title, PublishTime and CreateBy come
        // from the linked Notice, while IsRead comes from the link itself, so the result carries
        // that user's read state.
        CreateMap<UserNoticeEntity, NoticeDto>()
           .ForMember(d => d.Id, o => o.MapFrom(p => p.Notice.Id))
           .ForMember(d => d.Title, o => o.MapFrom(p => p.Notice.Title))
           .ForMember(d => d.PublishTime, o => o.MapFrom(p => p.Notice.PublishTime))
           .ForMember(d => d.IsRead, o => o.MapFrom(p => p.IsRead))
           .ForMember(d => d.CreateBy, o => o.MapFrom(p => p.Notice.CreateBy));

        /*******************基础Frame插件配置End*******************/

        CreateMap<DataAuditEntity, DataAuditDto>().ReverseMap();
        CreateMap<UserActionEntity, UserActionDto>();
        // User is ignored, so mapping a DTO does not populate the related user.
        CreateMap<UserActionDto, UserActionEntity>()
            .ForMember(d => d.User, o => o.Ignore());
    }

}
