// Stand-in for the shop host's store service.
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

public interface IStoreService
{
    Task<IList<Store>> GetAllStoresAsync();
    IList<Store> GetAllStores();
    Task<Store> GetStoreByIdAsync(int storeId);
}

public partial class StoreService : IStoreService
{
    private readonly IRepository<Store> _storeRepository;

    public StoreService(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    public virtual Task<IList<Store>> GetAllStoresAsync() =>
        _storeRepository.GetAllAsync(query => query.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id));

    public virtual Task<Store> GetStoreByIdAsync(int storeId) => _storeRepository.GetByIdAsync(storeId);

    public virtual IList<Store> GetAllStores() => GetAllStoresAsync().Result;
}

public interface IStoreMappingService
{
    Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : Nop.Core.BaseEntity, IStoreMappingSupported;
    Task<IList<StoreMapping>> GetStoreMappingsAsync<TEntity>(TEntity entity) where TEntity : Nop.Core.BaseEntity, IStoreMappingSupported;
    Task InsertStoreMappingAsync<TEntity>(TEntity entity, int storeId) where TEntity : Nop.Core.BaseEntity, IStoreMappingSupported;
    Task DeleteStoreMappingAsync(StoreMapping storeMapping);
}

/// <summary>
/// An entity limited to stores is shown in those stores only.
/// </summary>
public partial class StoreMappingService : IStoreMappingService
{
    private readonly IRepository<StoreMapping> _storeMappingRepository;

    public StoreMappingService(IRepository<StoreMapping> storeMappingRepository)
    {
        _storeMappingRepository = storeMappingRepository;
    }

    public virtual async Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : Nop.Core.BaseEntity, IStoreMappingSupported
    {
        if (entity == null)
            return false;
        // This stub skips the host's catalog setting for ignoring store limitations, under which
        // the host returns true here.
        if (storeId == 0 || !entity.LimitedToStores)
            return true;
        return (await GetStoreMappingsAsync(entity)).Any(m => m.StoreId == storeId);
    }

    public virtual Task<IList<StoreMapping>> GetStoreMappingsAsync<TEntity>(TEntity entity) where TEntity : Nop.Core.BaseEntity, IStoreMappingSupported
    {
        var entityName = entity.GetType().Name;
        return _storeMappingRepository.GetAllAsync(query => query.Where(m => m.EntityId == entity.Id && m.EntityName == entityName));
    }

    /// <summary>
    /// The host's service throws on a null entity or a zero store id; this stub inserts whatever it
    /// gets.
    /// </summary>
    public virtual Task InsertStoreMappingAsync<TEntity>(TEntity entity, int storeId) where TEntity : Nop.Core.BaseEntity, IStoreMappingSupported =>
        _storeMappingRepository.InsertAsync(new StoreMapping { EntityId = entity.Id, EntityName = entity.GetType().Name, StoreId = storeId });

    public virtual Task DeleteStoreMappingAsync(StoreMapping storeMapping) => _storeMappingRepository.DeleteAsync(storeMapping);
}
