/*
 * Adds bulk deletion of user-action records, including deleting all. Each variant returns an int.
 */
using Common.Frame.Dtos.Trace;
using Common.Service.Services.Interfaces;

namespace Common.Frame.Services.Trace.Interfaces;

/// <summary>
/// 用户操作服务
/// </summary>
public interface IUserActionService : IAuditService<UserActionDto>
{
    Task<int> DeleteM3Async();
    Task<int> DeleteM1Async();
    Task<int> DeleteW1Async();
    Task<int> DeleteD1Async();
    /// <summary>
    /// day is a double with default 30, allowing fractional spans.
    /// </summary>
    Task<int> DeleteDayAsync(double day = 30);
    Task<int> DeleteAllAsync();
}
