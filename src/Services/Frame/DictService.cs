using AutoMapper;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Frame;
using Common.Frame.Entities.Frame;
using Common.Frame.Services.Frame.Interfaces;
using Common.Service.Service;
using FluentValidation;

namespace Common.Frame.Services.Frame;
/// <inheritdoc/>
public class DictService : AuditService<FrameContext, DictEntity, DictDto>, IDictService
{
    /// <inheritdoc/>
    public DictService(Common.EntityFramework.Services.Interfaces.IRepository<FrameContext, DictEntity> repository, IMapper mapper, IValidator<DictDto> validator) : base(repository, mapper, validator)
    {
    }
}
