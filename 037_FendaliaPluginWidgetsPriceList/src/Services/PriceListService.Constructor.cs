/*
 * Wires up PriceListService's dependencies: repositories for price lists, their per-product prices
 * and their customer mappings, a static cache manager injected both as the concrete class and as
 * the interface, and the store and work contexts. The constructor stores each argument as passed,
 * without checking it for null.
 */
using Fendalia.Plugin.Widgets.PriceList.Domain;
using LinqToDB.Common;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Fendalia.Plugin.Widgets.PriceList.Services
{
    public partial class PriceListService : IPriceListService
    {
        private readonly IRepository<Domain.PriceList> _priceListRepository;
        private readonly IRepository<PriceListPrice> _priceListPriceRepository;
        private readonly IRepository<PriceListCustomerMapping> _priceListCustomerMappingRepository;
        /// <summary>
        /// Typed as the concrete StaticCacheManager, unlike _staticCacheManager, so the container
        /// must be able to resolve that class itself.
        /// </summary>
        private readonly StaticCacheManager _cacheManager;

        #region Fields

        protected readonly IWorkContext _workContext;
        protected readonly IStaticCacheManager _staticCacheManager;
        protected readonly IStoreContext _storeContext;

        #endregion Fields

        public PriceListService(
            IRepository<Domain.PriceList> priceListRepository,
             IRepository<PriceListPrice> priceListPriceRepository,
              IRepository<PriceListCustomerMapping> priceListCustomerMappingRepository,
            StaticCacheManager cacheManager,
              IStaticCacheManager staticCacheManager,
              IStoreContext storeContext,
            IWorkContext workContext)
        {
            _priceListRepository = priceListRepository;
            _priceListPriceRepository = priceListPriceRepository;
            this._cacheManager = cacheManager;
            _staticCacheManager = staticCacheManager;
            _storeContext = storeContext;
            _workContext = workContext;
            _priceListCustomerMappingRepository = priceListCustomerMappingRepository;
        }
    }
}
