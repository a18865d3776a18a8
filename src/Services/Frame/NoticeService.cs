using AutoMapper;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Frame;
using Common.Frame.Entities.Frame;
using Common.Frame.Services.Frame.Interfaces;
using Common.Service.Service;
using FluentValidation;

namespace Common.Frame.Services.Frame;
/// <inheritdoc/>
public class NoticeService : AuditService<FrameContext, NoticeEntity, NoticeDto>, INoticeService
{
    /// <inheritdoc/>
    public NoticeService(Common.EntityFramework.Services.Interfaces.IRepository<FrameContext, NoticeEntity> repository, IMapper mapper, IValidator<NoticeDto> validator) : base(repository, mapper, validator)
    {
    }
}
