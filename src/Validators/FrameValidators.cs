/*
 * Declares one FluentValidation validator per DTO, all without rules, so validating any instance
 * passes. Each fills the IValidator<T> slot of a service constructor, like NoticeService's
 * IValidator<NoticeDto>.
 */
using Common.Frame.Dtos.Account;
using Common.Frame.Dtos.Frame;
using Common.Frame.Dtos.Trace;
using Common.Service.Dtos;
using FluentValidation;

namespace Common.Frame.Validators;

// 服务构造所需的验证器，暂无规则

public class UserDtoValidator : AbstractValidator<UserDto>;

public class RoleDtoValidator : AbstractValidator<RoleDto>;

public class OrgDtoValidator : AbstractValidator<OrgDto>;

public class PermissionDtoValidator : AbstractValidator<PermissionDto>;

public class NoticeDtoValidator : AbstractValidator<NoticeDto>;

public class ConfigDtoValidator : AbstractValidator<ConfigDto>;

public class DictDtoValidator : AbstractValidator<DictDto>;

public class DictItemDtoValidator : AbstractValidator<DictItemDto>;

public class UserActionDtoValidator : AbstractValidator<UserActionDto>;

public class DataAuditDtoValidator : AbstractValidator<DataAuditDto>;

/// <summary>
/// Covers the base AuditDto, the type argument of IDataService's IAuditService&lt;AuditDto&gt;.
/// </summary>
public class AuditDtoValidator : AbstractValidator<AuditDto>;
