// Stand-in for the maker's Common.Service library, which no registry here serves. Only the members
// that src/ calls: base entities and DTOs, the generic audited service and its interface, paging and
// the audit-time interceptor.
using System.Linq.Expressions;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Common.EntityFramework.Services.Interfaces;
using Common.Service.Dtos;
using Common.Service.Entities;
using Common.Service.Pager.Models;
using Common.Service.Services.Interfaces;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Common.Service.Entities
{
    public class BaseEntity
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
    }

    public class AuditEntity : BaseEntity
    {
        public DateTime CreateAt { get; set; }
        public string CreateBy { get; set; }
        public DateTime? UpdateAt { get; set; }
        public string UpdateBy { get; set; }
    }
}

namespace Common.Service.Dtos
{
    public class BaseDto
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
    }

    public class AuditDto : BaseDto
    {
        public DateTime CreateAt { get; set; }
        public string CreateBy { get; set; }
        public DateTime? UpdateAt { get; set; }
        public string UpdateBy { get; set; }
    }
}

namespace Common.Service.Services.Interfaces
{
    /// <summary>
    /// Look-ups every audited service offers, written against its DTO.
    /// </summary>
    public interface IAuditService<TDto> where TDto : BaseDto
    {
        TDto FirstOrDefault(string keyValue);
        Task<TDto> FirstOrDefaultAsync(string keyValue);
        TDto FirstOrDefault(Expression<Func<TDto, bool>> whereExpressionDto);
        Task<TDto> FirstOrDefaultAsync(Expression<Func<TDto, bool>> whereExpressionDto);
        List<TDto> ToList(Expression<Func<TDto, bool>> whereExpressionDto);
        Task<List<TDto>> ToListAsync(Expression<Func<TDto, bool>> whereExpressionDto);
        bool Any(Expression<Func<TDto, bool>> whereExpressionDto);
        Task<bool> AnyAsync(Expression<Func<TDto, bool>> whereExpressionDto);
    }
}

namespace Common.Service.Service
{
    /// <summary>
    /// Generic service over one entity set; filters are written against the DTO and run in the
    /// database through the mapper's projection.
    /// </summary>
    public class AuditService<TContext, TEntity, TDto>(IRepository<TContext, TEntity> repository, IMapper mapper, IValidator<TDto> validator) : IAuditService<TDto>
        where TContext : DbContext where TEntity : BaseEntity where TDto : BaseDto
    {
        protected IRepository<TContext, TEntity> Repository { get; } = repository;
        protected IMapper Mapper { get; } = mapper;

        private IQueryable<TDto> Query() => Repository.Set().AsNoTracking().ProjectTo<TDto>(Mapper.ConfigurationProvider);

        public virtual TDto FirstOrDefault(string keyValue) => Query().FirstOrDefault(e => e.Id == keyValue);

        public virtual Task<TDto> FirstOrDefaultAsync(string keyValue) => Query().FirstOrDefaultAsync(e => e.Id == keyValue);

        public virtual TDto FirstOrDefault(Expression<Func<TDto, bool>> whereExpressionDto) => Query().FirstOrDefault(whereExpressionDto);

        public virtual Task<TDto> FirstOrDefaultAsync(Expression<Func<TDto, bool>> whereExpressionDto) => Query().FirstOrDefaultAsync(whereExpressionDto);

        public virtual List<TDto> ToList(Expression<Func<TDto, bool>> whereExpressionDto) => Query().Where(whereExpressionDto).ToList();

        public virtual Task<List<TDto>> ToListAsync(Expression<Func<TDto, bool>> whereExpressionDto) => Query().Where(whereExpressionDto).ToListAsync();

        public virtual bool Any(Expression<Func<TDto, bool>> whereExpressionDto) => Query().Any(whereExpressionDto);

        public virtual Task<bool> AnyAsync(Expression<Func<TDto, bool>> whereExpressionDto) => Query().AnyAsync(whereExpressionDto);

        /// <summary>
        /// Writes one value into one property of every matching row and returns how many rows
        /// changed.
        /// </summary>
        protected Task<int> UpdateAsync<TProperty>(Expression<Func<TEntity, bool>> filter, (Expression<Func<TEntity, TProperty>> Property, TProperty Value) setter)
            => Repository.Set().Where(filter).ExecuteUpdateAsync(s => s.SetProperty(setter.Property, setter.Value));

        /// <summary>
        /// Rows of any entity of the context, projected to a DTO.
        /// </summary>
        protected IQueryable<Dto> Set<Dto, Entity>() where Dto : BaseDto where Entity : BaseEntity
            => Repository.DbContext.Set<Entity>().AsNoTracking().ProjectTo<Dto>(Mapper.ConfigurationProvider);
    }
}

namespace Common.Service.Pager.Models
{
    public class Page
    {
        /// <summary>
        /// Page number, from 1.
        /// </summary>
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 20;
    }
}

namespace Common.Service.Pager
{
    public interface IPage<T>
    {
        List<T> Items { get; }
        int Total { get; }
        int PageNumber { get; }
        int PageSize { get; }
    }

    public record PageResult<T>(List<T> Items, int Total, int PageNumber, int PageSize) : IPage<T>;

    public static class PagerExtensions
    {
        public static async Task<IPage<T>> ToPageAsync<T>(this IQueryable<T> query, Page page)
        {
            var total = await query.CountAsync();
            var items = await query.Skip((page.PageNumber - 1) * page.PageSize).Take(page.PageSize).ToListAsync();
            return new PageResult<T>(items, total, page.PageNumber, page.PageSize);
        }
    }
}

namespace Common.Service.Interceptors
{
    /// <summary>
    /// Stamps CreateAt on added and UpdateAt on modified audited rows.
    /// </summary>
    public class AuditInterceptor : SaveChangesInterceptor
    {
        public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
        {
            Stamp(eventData.Context);
            return result;
        }

        public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
        {
            Stamp(eventData.Context);
            return ValueTask.FromResult(result);
        }

        private static void Stamp(DbContext context)
        {
            if (context is null) return;
            foreach (var entry in context.ChangeTracker.Entries<AuditEntity>())
            {
                if (entry.State == EntityState.Added) entry.Entity.CreateAt = DateTime.Now;
                else if (entry.State == EntityState.Modified) entry.Entity.UpdateAt = DateTime.Now;
            }
        }
    }
}
