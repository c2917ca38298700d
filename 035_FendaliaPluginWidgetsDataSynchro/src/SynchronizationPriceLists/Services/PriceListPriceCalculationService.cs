/*
 * Replaces the catalog's base price with a price taken from synchronized price lists, then lets
 * the standard calculation apply discounts and charges on top of it. GetFinalPriceAsync asks
 * CalculateOverrideForPrice for a price and passes it to the base class as the override. That
 * method searches the non-default lists for one that the customer qualifies for through list and
 * level mappings. When none qualifies, it falls back to the default list from the plugin settings,
 * and then to the product's own price.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services
{
    /// <summary>
    /// Built on the standard price calculation service, so every base-class step other than
    /// choosing the starting price stays unchanged.
    /// </summary>
    public class PriceListPriceCalculationService : PriceCalculationService
    {
        /// <summary>
        /// The list, level and mapping repositories are only read here. Together they decide
        /// whether a customer qualifies for a list and at what price.
        /// </summary>
        private readonly IRepository<PriceList> _priceListRepository;
        private readonly IRepository<PriceListPrice> _priceListPriceRepository;
        private readonly IRepository<PriceLevel> _priceLevelRepository;
        private readonly IRepository<PriceListCustomerMapping> _priceListCustomerMappingRepository;
        private readonly IRepository<PriceLevelCustomerMapping> _priceLevelCustomerMappingRepository;
        private readonly IRepository<PriceLevelPriceListPriceMapping> _priceLevelPriceListPriceMappingRepository;
        private readonly IRepository<PriceLevelPriceListMapping> _priceLevelPriceListMappingRepository;
        private readonly ISettingService _settingService;

        public PriceListPriceCalculationService(
            IRepository<PriceList> priceListRepository,
            IRepository<PriceListPrice> priceListPriceRepository,
            IRepository<PriceListCustomerMapping> priceListCustomerMappingRepository,
            IRepository<PriceLevelCustomerMapping> priceLevelCustomerMappingRepository,
            IRepository<PriceLevelPriceListPriceMapping> priceLevelPriceListPriceMappingRepository,
            IRepository<PriceLevelPriceListMapping> priceLevelPriceListMappingRepository,
            IRepository<PriceLevel> priceLevelRepository,
            ISettingService settingService,
            CatalogSettings catalogSettings,
            CurrencySettings currencySettings,
            ICategoryService categoryService,
            ICurrencyService currencyService,
            ICustomerService customerService,
            IDiscountService discountService,
            IManufacturerService manufacturerService,
            IProductAttributeParser productAttributeParser,
            IProductService productService,
            IStaticCacheManager staticCacheManager)
            : base(catalogSettings, currencySettings, categoryService, currencyService,
                customerService, discountService, manufacturerService,
                productAttributeParser, productService, staticCacheManager)
        {
            _priceListRepository = priceListRepository;
            _priceListPriceRepository = priceListPriceRepository;
            _priceLevelRepository = priceLevelRepository;
            _priceListCustomerMappingRepository = priceListCustomerMappingRepository;
            _priceLevelCustomerMappingRepository = priceLevelCustomerMappingRepository;
            _priceLevelPriceListPriceMappingRepository = priceLevelPriceListPriceMappingRepository;
            _priceLevelPriceListMappingRepository = priceLevelPriceListMappingRepository;
            _settingService = settingService;
        }

        /// <summary>
        /// The product null check runs before any lookup. CalculateOverrideForPrice reads
        /// product.Id, so a null product would otherwise fail further in.
        /// </summary>
        public override async Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal discountAmount, List<Discount> discounts)> GetFinalPriceAsync(Product product, Customer? customer, Store store,
            decimal? overriddenProductPrice = null,
            decimal additionalCharge = 0,
            bool includeDiscounts = true,
            int quantity = 1,
            DateTime? rentalStartDate = null, DateTime? rentalEndDate = null)
        {
            ArgumentNullException.ThrowIfNull(product);

            // Any override passed in by the caller is always replaced, so the base price logic
            // always starts from a price-list price, or the product's own price when nothing
            // matches. Discounts and the additional charge are still applied afterwards by the
            // base class.
            overriddenProductPrice = await CalculateOverrideForPrice(product, customer);

            return await base.GetFinalPriceAsync(product, customer, store, overriddenProductPrice, additionalCharge, includeDiscounts, quantity, rentalStartDate, rentalEndDate);
        }

        /// <summary>
        /// Resolves the list named in the settings. It returns null when no list matches that
        /// value.
        /// </summary>
        private async Task<PriceList> GetDefaultPriceList()
        {
            // The default list is named in the settings by its id or its external id.
            var defaultPriceListId = (await _settingService.LoadSettingAsync<DataSynchronizationSettings>()).DefaultPriceListId;
            return (await _priceListRepository.GetAllAsync(query =>
            {
                // A list matches if its numeric id, written as text, or its external id equals the
                // setting. If several lists match, the query has no ordering, so the one returned
                // first wins.
                query = query.Where(pl => pl.Id.ToString() == defaultPriceListId || pl.PriceListExternalId == defaultPriceListId);
                return query;
            })).FirstOrDefault();
        }

        /// <summary>
        /// Returns zero when there is no default list or it has no row for the product. The caller
        /// treats that zero as "no price".
        /// </summary>
        private async Task<decimal> GetDefaultPriceListPrice(int productId)
        {
            var defaultPriceList = await GetDefaultPriceList();

            if (defaultPriceList == null)
                return decimal.Zero;

            return (await _priceListPriceRepository.GetAllAsync(query =>
            {
                query = query.Where(plp => plp.PriceListId == defaultPriceList.Id && plp.ProductId == productId);
                return query;
            }))?.FirstOrDefault()?.Price ?? decimal.Zero;
        }

        /// <summary>
        /// Walks the price lists in ascending id, and the first list where the customer qualifies
        /// supplies the price. For example, if lists 1 and 2 both qualify, the price from list 1
        /// wins; with the LowestPricePriority setting the lower of their prices wins.
        /// </summary>
        public async Task<decimal> CalculateOverrideForPrice(Product product, Customer customer)
        {
            // Stays null unless lowest-price mode finds at least one qualifying price. A null here
            // sends the method to the default-list fallback.
            decimal? lowestPrice = null;

            var priceLists = await _priceListRepository.GetAllAsync(query =>
            {
                query = query.OrderBy(pl => pl.Id);
                return query;
            });

            foreach (var priceList in priceLists)
            {
                // The default list is never a candidate here, because it only serves as the
                // fallback. It is looked up again on every pass of the loop.
                if (priceList.Id == (await GetDefaultPriceList())?.Id)
                    continue;

                // Settings are reloaded on every pass. Only LowestPricePriority is read from them
                // inside the loop.
                var settings = await _settingService
                    .LoadSettingAsync<DataSynchronizationSettings>();

                var priceListPrices = await _priceListPriceRepository.GetAllAsync(query =>
                {
                    query = query.Where(plp => plp.PriceListId == priceList.Id && plp.ProductId == product.Id);
                    return query;
                });

                // Levels are loaded in ascending id, so an earlier level is checked
                // first. These levels are the same for every list in the loop.
                var priceLevelPrices = await _priceLevelRepository.GetAllAsync(query =>
                {
                    query = query.OrderBy(pl => pl.Id);
                    return query;
                });

                // A list is skipped when it has no price for this product, or when no price levels
                // exist at all.
                if (!priceListPrices.Any() || !priceLevelPrices.Any())
                {
                    continue;
                }

                bool customerEligible = false;

                // First condition: the customer must be mapped directly to this list.
                var priceListCustomerMapping = await _priceListCustomerMappingRepository.GetAllAsync(query =>
                {
                    query = query.Where(m => m.CustomerId == customer.Id && m.PriceListId == priceList.Id);
                    return query;
                });

                // Second condition: the list must be mapped to at least one level. Any level
                // counts, not only the one being checked in the loop below.
                var priceListMapping = await _priceLevelPriceListMappingRepository.GetAllAsync(query =>
                {
                    query = query.Where(m => m.PriceListId == priceList.Id);
                    return query;
                });

                // For each level in id order, the customer must be mapped to that level, and the
                // level must be mapped to this list's price row. Only the first level meeting
                // every condition counts.
                foreach (var priceLevel in priceLevelPrices)
                {
                    var priceLevelCustomerMapping = await _priceLevelCustomerMappingRepository.GetAllAsync(query =>
                    {
                        query = query.Where(m => m.CustomerId == customer.Id && m.PriceLevelId == priceLevel.Id);
                        return query;
                    });

                    var priceLevelPriceListPrice = await _priceLevelPriceListPriceMappingRepository.GetAllAsync(query =>
                    {
                        // Only the first price row of this list for the product is tested. The Any
                        // check above ensures that such a row exists.
                        query = query.Where(m => m.PriceListPriceId == priceListPrices.FirstOrDefault().Id && m.PriceLevelId == priceLevel.Id);
                        return query;
                    });

                    // All four sets must be non-empty. For example, a customer mapped to list 3
                    // and to level 2, with level 2 tied to list 3's price row and list 3 tied to
                    // some level, qualifies at level 2.
                    if (priceLevelCustomerMapping.Count > 0 && priceLevelPriceListPrice.Count > 0 && priceListCustomerMapping.Count > 0 && priceListMapping.Count > 0)
                    {
                        customerEligible = true;

                        // Finds the same first row again, because priceListPrices is already
                        // filtered by list and product.
                        var priceListPrice = priceListPrices
                            .FirstOrDefault(plp => plp.PriceListId == priceList.Id && plp.ProductId == product.Id);

                        // In first-match mode the first qualifying list's price is returned at
                        // once. Later lists are never examined.
                        if (priceListPrice != null && !settings.LowestPricePriority)
                            return priceListPrice.Price;
                        if (priceListPrice != null)
                            lowestPrice = Math.Min(lowestPrice ?? priceListPrice.Price, priceListPrice.Price);
                        // Stops checking levels once this list has qualified, so each list
                        // contributes at most one price.
                        break;
                    }
                }

                if (customerEligible && !settings.LowestPricePriority)
                    break;
            }

            // Only lowest-price mode sets this value, so first-match mode reaches the fallback
            // only when no list qualified.
            if (lowestPrice.HasValue)
                return lowestPrice.Value;

            // This is reached when no list qualifies for the customer. It yields the default list's
            // price, or the product's own price when there is no default list or it has no price
            // for the product.
            var defaultPrice = await GetDefaultPriceListPrice(product.Id);
            // A default-list price of zero counts as missing. For example, a stored default price
            // of 0 yields product.Price, while 12.50 yields 12.50.
            return defaultPrice > decimal.Zero ? defaultPrice : product.Price;
        }
    }
}
