// Stand-in for the maker's Common.EntityFramework library, which no registry here serves. Only the
// members that src/ calls: a generic repository over one DbContext, with its transaction, and its
// registration.
using System.Linq.Expressions;
using Common.EntityFramework.Services;
using Common.EntityFramework.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Common.EntityFramework.Services.Interfaces
{
    public interface IRepository<TContext, TEntity> where TContext : DbContext where TEntity : class
    {
        TContext DbContext { get; }
        DbSet<TEntity> Set();
        Task BeginAsync();
        /// <summary>
        /// Saves what was staged, commits the open transaction and returns the rows written.
        /// </summary>
        Task<int> CommitAsync();
        Task RollbackAsync();
        /// <summary>
        /// A repository of another entity on the same context, and so in the same transaction.
        /// </summary>
        IRepository<TContext, T> GetRepository<T>() where T : class;
        Task<List<TEntity>> ToListAsync(Expression<Func<TEntity, bool>> filter);
        void Add(List<TEntity> entities);
        Task AddAsync(List<TEntity> entities);
        void Delete(Expression<Func<TEntity, bool>> filter);
        Task DeleteAsync(Expression<Func<TEntity, bool>> filter);
        Task DeleteAsync(List<TEntity> entities);
        Task<int> ExecuteDeleteAsync(Expression<Func<TEntity, bool>> filter);
    }
}

namespace Common.EntityFramework.Services
{
    public class Repository<TContext, TEntity>(TContext dbContext) : IRepository<TContext, TEntity> where TContext : DbContext where TEntity : class
    {
        public TContext DbContext { get; } = dbContext;

        public DbSet<TEntity> Set() => DbContext.Set<TEntity>();

        public async Task BeginAsync() => await DbContext.Database.BeginTransactionAsync();

        public async Task<int> CommitAsync()
        {
            var rows = await DbContext.SaveChangesAsync();
            await DbContext.Database.CommitTransactionAsync();
            return rows;
        }

        public async Task RollbackAsync()
        {
            if (DbContext.Database.CurrentTransaction is not null) await DbContext.Database.RollbackTransactionAsync();
            DbContext.ChangeTracker.Clear();
        }

        public IRepository<TContext, T> GetRepository<T>() where T : class => new Repository<TContext, T>(DbContext);

        public Task<List<TEntity>> ToListAsync(Expression<Func<TEntity, bool>> filter) => Set().Where(filter).ToListAsync();

        public void Add(List<TEntity> entities) => Set().AddRange(entities);

        public Task AddAsync(List<TEntity> entities) => Set().AddRangeAsync(entities);

        public void Delete(Expression<Func<TEntity, bool>> filter) => Set().RemoveRange(Set().Where(filter).ToList());

        public async Task DeleteAsync(Expression<Func<TEntity, bool>> filter) => Set().RemoveRange(await Set().Where(filter).ToListAsync());

        public Task DeleteAsync(List<TEntity> entities)
        {
            Set().RemoveRange(entities);
            return Task.CompletedTask;
        }

        public Task<int> ExecuteDeleteAsync(Expression<Func<TEntity, bool>> filter) => Set().Where(filter).ExecuteDeleteAsync();
    }
}

namespace Common.EntityFramework.Extensions
{
    public static class EntityFrameworkExtensions
    {
        /// <summary>
        /// Registers IRepository&lt;TContext, TEntity&gt; for every context and entity, scoped.
        /// </summary>
        public static IServiceCollection AddEFRepository(this IServiceCollection services) => services.AddScoped(typeof(IRepository<,>), typeof(Repository<,>));

        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, Expression<Func<T, bool>> filter, bool condition) => condition ? query.Where(filter) : query;
    }
}
