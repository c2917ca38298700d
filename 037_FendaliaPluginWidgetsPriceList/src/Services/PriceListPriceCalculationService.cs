/*
 * Replaces the base product price used by nopCommerce's final-price calculation with a value this
 * plugin computes for the product and customer. GetFinalPriceAsync gets that value from
 * CalculateOverrideForPrice and passes it as overriddenProductPrice, leaving every other argument
 * unchanged for PriceCalculationService. The repositories give access to price lists, per-product
 * list prices, price levels, and the mappings that tie levels and lists to customers and to each
 * other. GetDefaultPriceList and GetDefaultPriceListPrice read the list flagged IsDefault and a
 * product's price in it.
 */
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Fendalia.Plugin.Widgets.PriceList.Domain;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Logging;
using System.Linq;

namespace Fendalia.Plugin.Widgets.PriceList.Services;

public partial class PriceListPriceCalculationService : PriceCalculationService
{
    /// <summary>
    /// Read-only handles to the plugin's pricing tables, assigned once in the constructor.
    /// </summary>
    private readonly IRepository<Domain.PriceList> _priceListRepository;
    private readonly IRepository<Domain.PriceListPrice> _priceListPriceRepository;
    private readonly IRepository<Domain.PriceLevel> _priceLevelRepository;
    private readonly IRepository<Domain.PriceListCustomerMapping> _priceListCustomerMappingRepository;
    private readonly IRepository<Domain.PriceLevelCustomerMapping> _priceLevelCustomerMappingRepository;
    private readonly IRepository<Domain.PriceLevelPriceListPriceMapping> _priceLevelPriceListPriceMappingRepository;
    private readonly IRepository<Domain.PriceLevelPriceListMapping> _priceLevelPriceListMappingRepository;

    private readonly ISettingService _settingService;

    /// <summary>
    /// The seven plugin repositories and the setting service are kept here, while the catalog,
    /// currency, discount and cache dependencies go straight to PriceCalculationService unchanged.
    /// </summary>
    public PriceListPriceCalculationService(
       IRepository<Fendalia.Plugin.Widgets.PriceList.Domain.PriceList> priceListRepository, 
       IRepository<Fendalia.Plugin.Widgets.PriceList.Domain.PriceListPrice> priceListPriceRepository, 
       IRepository<Fendalia.Plugin.Widgets.PriceList.Domain.PriceListCustomerMapping> priceListCustomerMappingRepository, 
       IRepository<Fendalia.Plugin.Widgets.PriceList.Domain.PriceLevelCustomerMapping> priceLevelCustomerMappingRepository, 
       IRepository<Fendalia.Plugin.Widgets.PriceList.Domain.PriceLevelPriceListPriceMapping> priceLevelPriceListPriceMappingRepository, 
       IRepository<Fendalia.Plugin.Widgets.PriceList.Domain.PriceLevelPriceListMapping> priceLevelPriceListMappingRepository, 
       IRepository<Fendalia.Plugin.Widgets.PriceList.Domain.PriceLevel> priceLevelRepository, 
       ISettingService settingService, CatalogSettings catalogSettings, CurrencySettings currencySettings, ICategoryService categoryService, ICurrencyService currencyService, ICustomerService customerService, IDiscountService discountService, IManufacturerService manufacturerService, IProductAttributeParser productAttributeParser, IProductService productService, IStaticCacheManager staticCacheManager) : base(catalogSettings, currencySettings, categoryService, currencyService, customerService, discountService, manufacturerService, productAttributeParser, productService, staticCacheManager)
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

    public override async Task<(decimal finalPrice, decimal discountAmount, decimal finalPriceWithoutDiscount, List<Discount> appliedDiscounts)> GetFinalPriceAsync(Nop.Core.Domain.Catalog.Product product, Customer customer, Store store, decimal? overriddenProductPrice, decimal additionalCharge, bool includeDiscounts, int quantity, DateTime? rentalStartDate, DateTime? rentalEndDate)
    {
        ArgumentNullException.ThrowIfNull(product);

        // The computed value takes precedence over whatever price override the caller passed in.
        var overrideBy = await this.CalculateOverrideForPrice(product, customer);

        // The caller's overriddenProductPrice is overwritten here even when the caller supplied
        // its own value.
        overriddenProductPrice = overrideBy;

        // Discounts, quantity, additional charge and rental dates are all still handled by the
        // base implementation using the replaced price.
        return await base.GetFinalPriceAsync(product, customer, store, overriddenProductPrice, additionalCharge, includeDiscounts, quantity, rentalStartDate, rentalEndDate);
    }

    /// <summary>
    /// Returns the first list with IsDefault set, or null when none is flagged; the query has no
    /// ordering, so if several lists are flagged, which one comes back is not fixed.
    /// </summary>
    private async Task<Domain.PriceList> GetDefaultPriceList()
    {
        return (await _priceListRepository.GetAllAsync(query =>
        {
            query = query.Where(pl => pl.IsDefault);
            return query;
        })).FirstOrDefault();
    }

    /// <summary>
    /// Returns zero both when no default list exists and when the product has no row in it, so a
    /// missing price and a stored price of 0 look the same to the caller.
    /// </summary>
    private async Task<decimal> GetDefaultPriceListPrice(int productId)
    {
        var defaultPriceList = await GetDefaultPriceList();

        if (defaultPriceList == null)
        {
            return default;
        }

        var defaultPriceListPrice = (await _priceListPriceRepository.GetAllAsync(query =>
        {
            // ProductId holds the nopCommerce product id, which PriceListService writes from the
            // product extender's NOPCProductID, so a nopCommerce id must be passed here.
            query = query.Where(plp => plp.PriceListId == defaultPriceList.Id && plp.ProductId == productId);
            return query;
        })).FirstOrDefault();

        return defaultPriceListPrice?.Price ?? decimal.Zero;
    }
}
