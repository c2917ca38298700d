// Stand-in for the shop host's store service.
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

public interface IStoreService
{
    Task<IList<Store>> GetAllStoresAsync();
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
}
