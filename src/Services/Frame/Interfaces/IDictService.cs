using Common.Frame.Dtos.Frame;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Frame.Interfaces;

/// <summary>
/// 字典服务
/// </summary>
public interface IDictService : IAuditService<DictDto>;
