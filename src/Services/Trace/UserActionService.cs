/*
 * Purges stored user action records older than a chosen age, counted back from the local current
 * time. The fixed windows and the day-count variant all compute a cutoff and delegate to one
 * private bulk delete. The result is the count the repository reports.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using Common.EntityFramework.Services.Interfaces;
using Common.Frame.Contexts;
using Common.Frame.Dtos.Trace;
using Common.Frame.Entities.Trace;
using Common.Frame.Services.Trace.Interfaces;
using Common.Service.Service;
using FluentValidation;

namespace Common.Frame.Services.Trace;

public class UserActionService(
    IRepository<FrameContext, UserActionEntity> repository,
    IMapper mapper,
    IValidator<UserActionDto> validator)
    : AuditService<FrameContext, UserActionEntity, UserActionDto>(repository, mapper, validator), IUserActionService
{
    /// <summary>
    /// Months are calendar months, so the span varies with month length.
    /// </summary>
    public Task<int> DeleteM3Async() => DeleteBeforeAsync(DateTime.Now.AddMonths(-3));

    public Task<int> DeleteM1Async() => DeleteBeforeAsync(DateTime.Now.AddMonths(-1));

    public Task<int> DeleteW1Async() => DeleteBeforeAsync(DateTime.Now.AddDays(-7));

    public Task<int> DeleteD1Async() => DeleteBeforeAsync(DateTime.Now.AddDays(-1));

    /// <summary>
    /// Defaults to 30 days. For example, day = 0.5 removes everything created before twelve hours
    /// ago.
    /// </summary>
    public Task<int> DeleteDayAsync(double day = 30) => DeleteBeforeAsync(DateTime.Now.AddDays(-day));

    /// <summary>
    /// No filter applies here, so every user action row is removed regardless of age.
    /// </summary>
    public Task<int> DeleteAllAsync() => Repository.ExecuteDeleteAsync(e => true);

    /// <summary>
    /// Rows created at or after the cutoff are kept, so the boundary instant survives.
    /// </summary>
    private Task<int> DeleteBeforeAsync(DateTime before) => Repository.ExecuteDeleteAsync(e => e.CreateAt < before);
}
