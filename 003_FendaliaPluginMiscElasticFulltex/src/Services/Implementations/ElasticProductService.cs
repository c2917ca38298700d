/*
 * Replaces nopCommerce's product search so that plain keyword searches are answered by
 * Elasticsearch, while all other searches fall back to the database implementation. On the
 * Elasticsearch path it takes a page of ranked product ids and a total count. It loads those
 * products from the database in ranked order and drops any that are deleted, hidden, outside their
 * availability window, or refused by the ACL or store mapping. It then marks each remaining
 * product with whether the current customer has ever ordered it. The result is a paged list of the
 * kept products with the total from Elasticsearch.
 */
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Core;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Security;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Shipping.Date;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Core.Caching;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Services.Vendors;
using Microsoft.Extensions.Logging;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;


namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;

public class ElasticProductService : ProductService
{
    private readonly ILogger<ElasticProductService> _logger;
    private readonly ElasticUtilsService _elasticUtilsService;
    private readonly ISettingService _settingService;
    private readonly IWorkContext _workContext;
    private readonly IGenericAttributeService _genericAttributeService;
    /// <summary>
    /// Keeps its own references to the ACL and store mapping services it passes to the base class,
    /// for the per-product checks on the Elasticsearch path.
    /// </summary>
    private readonly IAclService _elasticAclService;
    private readonly IStoreMappingService _elasticStoreMappingService;

    /// <summary>
    /// Every base dependency is passed through unchanged. The last four parameters are used only by
    /// this class, so the container must be able to supply ElasticUtilsService and a generic
    /// ILogger.
    /// </summary>
    public ElasticProductService(
        CatalogSettings catalogSettings,
        CommonSettings commonSettings,
        IAclService aclService,
        ICustomerService customerService,
        IDateRangeService dateRangeService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        IProductAttributeParser productAttributeParser,
        IProductAttributeService productAttributeService,
        IRepository<Category> categoryRepository,
        IRepository<CrossSellProduct> crossSellProductRepository,
        IRepository<DiscountProductMapping> discountProductMappingRepository,
        IRepository<LocalizedProperty> localizedPropertyRepository,
        IRepository<Manufacturer> manufacturerRepository,
        IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductAttributeMapping> productAttributeMappingRepository,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<ProductManufacturer> productManufacturerRepository,
        IRepository<ProductPicture> productPictureRepository,
        IRepository<ProductProductTagMapping> productProductTagMappingRepository,
        IRepository<ProductReview> productReviewRepository,
        IRepository<ProductReviewHelpfulness> productReviewHelpfulnessRepository,
        IRepository<ProductSpecificationAttribute> productSpecificationAttributeRepository,
        IRepository<ProductTag> productTagRepository,
        IRepository<ProductVideo> productVideoRepository,
        IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository,
        IRepository<RelatedProduct> relatedProductRepository,
        IRepository<Shipment> shipmentRepository,
        IRepository<StockQuantityHistory> stockQuantityHistoryRepository,
        IRepository<TierPrice> tierPriceRepository,
        ISearchPluginManager searchPluginManager,
        IStaticCacheManager staticCacheManager,
        IStoreService storeService,
        IVendorService vendorService,
        IStoreMappingService storeMappingService,
        IWorkContext workContext,
        LocalizationSettings localizationSettings,
        ILogger<ElasticProductService> logger,
        ElasticUtilsService elasticUtilsService,
        ISettingService settingService,
        IGenericAttributeService genericAttributeService)
        : base(
            catalogSettings,
            commonSettings,
            aclService,
            customerService,
            dateRangeService,
            languageService,
            localizationService,
            productAttributeParser,
            productAttributeService,
            categoryRepository,
            crossSellProductRepository,
            discountProductMappingRepository,
            localizedPropertyRepository,
            manufacturerRepository,
            productRepository,
            productAttributeCombinationRepository,
            productAttributeMappingRepository,
            productCategoryRepository,
            productManufacturerRepository,
            productPictureRepository,
            productProductTagMappingRepository,
            productReviewRepository,
            productReviewHelpfulnessRepository,
            productSpecificationAttributeRepository,
            productTagRepository,
            productVideoRepository,
            productWarehouseInventoryRepository,
            relatedProductRepository,
            shipmentRepository,
            stockQuantityHistoryRepository,
            tierPriceRepository,
            searchPluginManager,
            staticCacheManager,
            storeService,
            vendorService,
            storeMappingService,
            workContext,
            localizationSettings)
    {
        _logger = logger;
        _elasticUtilsService = elasticUtilsService;
        _settingService = settingService;
        _workContext = workContext;
        _genericAttributeService = genericAttributeService;
        _elasticAclService = aclService;
        _elasticStoreMappingService = storeMappingService;
    }

    public override async Task<IPagedList<Product>> SearchProductsAsync(
        int pageIndex = 0,
        int pageSize = int.MaxValue,
        IList<int> categoryIds = null,
        IList<int> manufacturerIds = null,
        int storeId = 0,
        int vendorId = 0,
        int warehouseId = 0,
        ProductType? productType = null,
        bool visibleIndividuallyOnly = false,
        bool excludeFeaturedProducts = false,
        decimal? priceMin = null,
        decimal? priceMax = null,
        int productTagId = 0,
        string keywords = null,
        bool searchDescriptions = false,
        bool searchManufacturerPartNumber = true,
        bool searchSku = true,
        bool searchProductTags = false,
        int languageId = 0,
        IList<SpecificationAttributeOption> filteredSpecOptions = null,
        ProductSortingEnum orderBy = ProductSortingEnum.Position,
        bool showHidden = false,
        bool? overridePublished = null)
    {
        _logger.LogInformation("[Elastic Override] keywords: " + keywords);
        // Settings are read on every search, so turning SearchActive on or off takes effect on the
        // next call.
        var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>();
        
        // Searches without keywords, such as category listings and the full reindex, always use
        // the database search, as do keyword searches with filters or a non-default sort order.
        var hasDatabaseFilters = (categoryIds?.Any(id => id != 0) ?? false) ||
            (manufacturerIds?.Any(id => id != 0) ?? false) ||
            vendorId > 0 || warehouseId > 0 || productType.HasValue || excludeFeaturedProducts ||
            priceMin.HasValue || priceMax.HasValue || productTagId > 0 ||
            (filteredSpecOptions?.Any() ?? false) || orderBy != ProductSortingEnum.Position;
        // Keywords made only of whitespace count as no keywords.
        if (!settings.SearchActive || string.IsNullOrWhiteSpace(keywords) || hasDatabaseFilters)
        {
            return await base.SearchProductsAsync(
                pageIndex,
                pageSize,
                categoryIds,
                manufacturerIds,
                storeId,
                vendorId,
                warehouseId,
                productType,
                visibleIndividuallyOnly,
                excludeFeaturedProducts,
                priceMin,
                priceMax,
                productTagId,
                keywords,
                searchDescriptions,
                searchManufacturerPartNumber,
                searchSku,
                searchProductTags,
                languageId,
                filteredSpecOptions,
                orderBy,
                showHidden,
                overridePublished);
        }

        // Paging is done by Elasticsearch; this path is only taken without category, price, vendor
        // or sorting arguments.
        var searchResult = await _elasticUtilsService.SearchProductIdsAsync(keywords, pageIndex, pageSize, storeId, !searchDescriptions);
        // The ids keep the order Elasticsearch returned them in, and the rest of the method keeps
        // that order.
        var productIds = searchResult.ProductIds.Select(item => item.ProductId).ToList();
        // The total is the Elasticsearch hit count, taken before the deleted, visibility, ACL and
        // store checks below, so it can exceed the number of products the pages actually hold.
        var totalCount = searchResult.TotalCount;

        // With no hits, an empty page that still carries the reported total is returned before any
        // database or order lookups.
        if (productIds == null || !productIds.Any())
        {
            return new PagedList<Product>(new List<Product>(), pageIndex, pageSize, totalCount);
        }

        var products = await GetProductsByIdsAsync(productIds.ToArray());
        
        // Puts the loaded products back into ranked order and drops ids that have no loaded
        // product. For ids [7, 3, 9] where product 3 did not load, the result is 7 then 9.
        var orderedProducts = productIds
            .Select(id => products.FirstOrDefault(p => p.Id == id))
            .Where(p => p != null)
            .ToList();

        var searchedProducts = new List<Product>();
        // One timestamp is taken so every product is checked against the same moment.
        var utcNow = DateTime.UtcNow;

        foreach (var product in orderedProducts)
        {
            // Deleted products are skipped even when showHidden is true.
            if (product.Deleted)
                continue;

            if (visibleIndividuallyOnly && !product.VisibleIndividually)
                continue;

            // These checks apply only when showHidden is false. With showHidden set, the only
            // publish check is the optional match against overridePublished.
            if (!showHidden)
            {
                if (!product.Published)
                    continue;

                // A missing start or end date leaves that side open. For example, a product with
                // no start date and an end date already past is skipped.
                if (utcNow < (product.AvailableStartDateTimeUtc ?? DateTime.MinValue) ||
                    utcNow > (product.AvailableEndDateTimeUtc ?? DateTime.MaxValue))
                    continue;

                // Checks the product's access control list against the current customer's roles.
                if (!await _elasticAclService.AuthorizeAsync(product))
                    continue;
            }
            else if (overridePublished.HasValue && product.Published != overridePublished.Value)
            {
                continue;
            }

            // The store check applies in both modes, but only when a store id is given. storeId 0
            // accepts products from any store.
            if (storeId > 0 && !await _elasticStoreMappingService.AuthorizeAsync(product, storeId))
                continue;

            searchedProducts.Add(product);
        }

        var customer = await _workContext.GetCurrentCustomerAsync();

        // IOrderService is resolved from the engine container when this line runs; it is not taken
        // through the constructor.
        var _orderService = EngineContext.Current.Resolve<IOrderService>();
        // Loads every order of the current customer, of any status, in one page, and then fetches
        // each order's items with a separate call. The cost of this step grows with the customer's
        // order history, not with the page size.
        var customerOrders = await _orderService.SearchOrdersAsync(
                    customerId: customer.Id,
                    pageIndex: 0,
                    pageSize: int.MaxValue);

        // A set, so a product bought in several orders is counted once in the log below.
        var purchasedProductIds = new HashSet<int>();

        foreach (var order in customerOrders)
        {
            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
            foreach (var item in orderItems)
            {
                purchasedProductIds.Add(item.ProductId);
            }
        }

        foreach (var product in searchedProducts)
        {
            var isAlreadyPurchased = purchasedProductIds.Contains(product.Id);

            // Writes the flag, true or false, for every product on the page into the product's
            // generic attributes under the key AlreadyPurchased. That is one save per product.
            await _genericAttributeService.SaveAttributeAsync(
                product,
                $"AlreadyPurchased",
                isAlreadyPurchased);
        }

        _logger.LogInformation($"[Elastic Override] Zákazník {customer.Email} má {purchasedProductIds.Count} koupených produktů.");

        // The list holds only the kept products of this page, together with the caller's page
        // index and size.
        return new PagedList<Product>(
            searchedProducts,
            pageIndex,
            pageSize,
            totalCount);
    }
}
