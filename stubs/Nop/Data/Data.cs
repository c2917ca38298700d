// Stand-in for the shop host's data layer: every entity type is kept in memory, and inserts,
// updates and deletes publish the entity events as the host's repository does.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Events;
using Nop.Services.Events;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true, bool useShortTermCache = false);
        Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>>? func = null, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task InsertAsync(IList<TEntity> entities, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true);
        Task TruncateAsync(bool resetIdentity = false);
        Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate);
        IList<TEntity> GetAll(Func<IQueryable<TEntity>, IQueryable<TEntity>>? selector = null, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true);
        Task<Nop.Core.IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>>? func = null, int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false, bool includeDeleted = true);
        TEntity GetById(int? id, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true);
        Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true);
        void Update(TEntity entity, bool publishEvent = true);
    }

    /// <summary>
    /// The rows of every entity type, shared by all repositories of one running shop.
    /// </summary>
    public class InMemoryDataStore
    {
        private readonly ConcurrentDictionary<Type, Table> _tables = new();

        public Table For(Type entityType) => _tables.GetOrAdd(entityType, _ => new Table());

        /// <summary>
        /// Loads a row with the id it already has (the shop's stored data at start).
        /// </summary>
        public void Load(BaseEntity entity)
        {
            var table = For(entity.GetType());
            lock (table)
            {
                table.Rows.Add(entity);
                table.NextId = Math.Max(table.NextId, entity.Id + 1);
            }
        }

        public class Table
        {
            public List<BaseEntity> Rows { get; } = new();
            public int NextId { get; set; } = 1;
        }
    }

    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly InMemoryDataStore.Table _table;
        private readonly IEventPublisher _eventPublisher;

        public EntityRepository(InMemoryDataStore store, IEventPublisher eventPublisher)
        {
            _table = store.For(typeof(TEntity));
            _eventPublisher = eventPublisher;
        }

        /// <summary>
        /// Unlike the host's live database table, each read gives a snapshot list of the rows, so
        /// later inserts or deletes don't show in a query already taken, though the entity objects
        /// are shared.
        /// </summary>
        public IQueryable<TEntity> Table
        {
            get
            {
                lock (_table)
                    return _table.Rows.Cast<TEntity>().ToList().AsQueryable();
            }
        }

        /// <summary>
        /// getCacheKey, includeDeleted and useShortTermCache are ignored. The host leaves out
        /// soft-deleted rows when includeDeleted is false and can serve the lookup from a cache,
        /// but this stub returns any row with the id, deleted or not.
        /// </summary>
        public Task<TEntity> GetByIdAsync(int? id, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true, bool useShortTermCache = false)
        {
            return Task.FromResult(Table.FirstOrDefault(e => e.Id == id)!);
        }

        /// <summary>
        /// includeDeleted is ignored here, unlike in the host and in GetAll and GetAllPagedAsync
        /// below, so soft-deleted rows are always returned.
        /// </summary>
        public Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>>? func = null, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true)
        {
            var query = func == null ? Table : func(Table);
            return Task.FromResult<IList<TEntity>>(query.ToList());
        }

        public async Task InsertAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            // As the database's identity column does, every inserted row gets a new id.
            lock (_table)
            {
                entity.Id = _table.NextId++;
                _table.Rows.Add(entity);
            }
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityInsertedEvent<TEntity>(entity));
        }

        public async Task InsertAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entities);
            foreach (var entity in entities)
                await InsertAsync(entity, publishEvent);
        }

        /// <summary>
        /// This stub throws on a missing row, while the host's update of a row that does not exist
        /// changes nothing. The stored object is replaced by the given one.
        /// </summary>
        public async Task UpdateAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            lock (_table)
            {
                var index = _table.Rows.FindIndex(e => e.Id == entity.Id);
                if (index < 0)
                    throw new InvalidOperationException($"{typeof(TEntity).Name} {entity.Id} does not exist");
                _table.Rows[index] = entity;
            }
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
        }

        public async Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entities);
            foreach (var entity in entities)
                await UpdateAsync(entity, publishEvent);
        }

        public async Task DeleteAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            // A soft-deleted entity stays, marked deleted.
            if (entity is Nop.Core.Domain.Common.ISoftDeletedEntity softDeleted)
                softDeleted.Deleted = true;
            else
                lock (_table)
                    _table.Rows.RemoveAll(e => e.Id == entity.Id);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(entity));
        }

        public async Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entities);
            foreach (var entity in entities.ToList())
                await DeleteAsync(entity, publishEvent);
        }

        /// <returns>The number of rows deleted; as the host's bulk delete, no events are published</returns>
        public Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate)
        {
            var match = predicate.Compile();
            lock (_table)
                return Task.FromResult(_table.Rows.RemoveAll(e => match((TEntity)e)));
        }

        /// <summary>
        /// The rows (soft-deleted ones only when asked for), shaped by the selector.
        /// </summary>
        public IList<TEntity> GetAll(Func<IQueryable<TEntity>, IQueryable<TEntity>>? selector = null, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true) =>
            Query(selector, includeDeleted).ToList();

        public Task<Nop.Core.IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>>? func = null, int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false, bool includeDeleted = true) =>
            Query(func, includeDeleted).ToPagedListAsync(pageIndex, pageSize, getOnlyTotalCount);

        private IQueryable<TEntity> Query(Func<IQueryable<TEntity>, IQueryable<TEntity>>? func, bool includeDeleted)
        {
            var query = includeDeleted ? Table : Table.Where(e => !(e is Nop.Core.Domain.Common.ISoftDeletedEntity) || !((Nop.Core.Domain.Common.ISoftDeletedEntity)e).Deleted);
            return func == null ? query : func(query);
        }

        public TEntity GetById(int? id, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true) => Table.FirstOrDefault(e => e.Id == id)!;

        /// <summary>
        /// This ignores includeDeleted and keeps table order, while the host leaves out
        /// soft-deleted rows when asked and returns rows in the order of ids.
        /// </summary>
        public Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<ICacheKeyService, CacheKey>? getCacheKey = null, bool includeDeleted = true) =>
            Task.FromResult<IList<TEntity>>(Table.Where(e => ids.Contains(e.Id)).ToList());

        public void Update(TEntity entity, bool publishEvent = true) => UpdateAsync(entity, publishEvent).Wait();

        /// <summary>
        /// Empties the table at once, publishing no events, as the database's truncate does.
        /// </summary>
        public Task TruncateAsync(bool resetIdentity = false)
        {
            lock (_table)
            {
                _table.Rows.Clear();
                if (resetIdentity)
                    _table.NextId = 1;
            }
            return Task.CompletedTask;
        }
    }

    public interface INopDataProvider
    {
        Task<IList<T>> QueryAsync<T>(string sql, params LinqToDB.Data.DataParameter[] parameters);
    }

    /// <summary>
    /// The stand-in keeps its entities in memory and has no SQL tables: every query finds no rows
    /// (so INFORMATION_SCHEMA.TABLES says that no table exists).
    /// </summary>
    public class InMemoryDataProvider : INopDataProvider
    {
        public Task<IList<T>> QueryAsync<T>(string sql, params LinqToDB.Data.DataParameter[] parameters) => Task.FromResult<IList<T>>(new List<T>());
    }
}

namespace System.Linq
{
    /// <summary>
    /// The asynchronous query methods the host offers on IQueryable.
    /// </summary>
    public static class AsyncIQueryableExtensions
    {
        public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source,
            Expression<Func<TSource, bool>>? predicate = null)
        {
            return Task.FromResult(predicate == null ? source.FirstOrDefault()! : source.FirstOrDefault(predicate)!);
        }

        public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source) => Task.FromResult(source.ToList());

        public static Task<Dictionary<TKey, TElement>> ToDictionaryAsync<TSource, TKey, TElement>(this IQueryable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector) where TKey : notnull =>
            Task.FromResult(source.ToDictionary(keySelector, elementSelector));

        public static Task<List<TSource>> ToListAsync<TSource>(this IEnumerable<TSource> source) => Task.FromResult(source.ToList());

        public static Task<Dictionary<TKey, TSource>> ToDictionaryAsync<TSource, TKey>(this IQueryable<TSource> source, Func<TSource, TKey> keySelector) where TKey : notnull =>
            Task.FromResult(source.ToDictionary(keySelector));

        public static Task<bool> AnyAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>>? predicate = null) =>
            Task.FromResult(predicate == null ? source.Any() : source.Any(predicate));

        /// <summary>
        /// The host counts the rows and takes one page itself. This stub passes every row to
        /// PagedList, with a count only when getOnlyTotalCount is set.
        /// </summary>
        public static Task<Nop.Core.IPagedList<TSource>> ToPagedListAsync<TSource>(this IQueryable<TSource> source, int pageIndex, int pageSize, bool getOnlyTotalCount = false) =>
            Task.FromResult<Nop.Core.IPagedList<TSource>>(new Nop.Core.PagedList<TSource>(getOnlyTotalCount ? new List<TSource>() : source.ToList(), pageIndex, pageSize,
                getOnlyTotalCount ? source.Count() : null));
    }
}
