using Common.Frame.Dtos.Frame;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Frame.Interfaces;

/// <summary>
/// 通知服务
/// </summary>
public interface INoticeService : IAuditService<NoticeDto>;
