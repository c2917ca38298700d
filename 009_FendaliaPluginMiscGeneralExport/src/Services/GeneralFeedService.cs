/*
 * Builds an XML product feed for the current store and returns it as a string.
 * GenerateFeedXmlAsync loads the store's GeneralExportSettings and returns an empty string when
 * the feed is off. Otherwise it reads published, undeleted, individually visible simple products.
 * For each product the store mapping allows, it collects the final price, an EUR price, the SEO
 * URL, the first picture, the first manufacturer, delivery data and category paths into a product
 * element under an eshop root. BuildCategoryPathAsync and StripHtml are helpers it calls while
 * filling each product element.
 */
using Microsoft.EntityFrameworkCore;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Shipping;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Fendalia.Plugin.Misc.GeneralExport.Services;

/// <summary>
/// Holds only injected services, so each call reads the current store, customer and settings anew.
/// </summary>
public class GeneralFeedService : IGeneralFeedService
{
    #region Fields

    private readonly IProductService _productService;
    private readonly IRepository<Product> _productRepository;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly IPictureService _pictureService;
    private readonly IManufacturerService _manufacturerService;
    private readonly ICategoryService _categoryService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly ISettingService _settingService;
    private readonly ICurrencyService _currencyService;
    private readonly IRepository<DeliveryDate> _deliveryDateRepository;

    #endregion

    #region Ctor

    public GeneralFeedService(
        IProductService productService,
        IRepository<Product> productRepository,
        IStoreContext storeContext,
        IWorkContext workContext,
        IPriceCalculationService priceCalculationService,
        IPictureService pictureService,
        IManufacturerService manufacturerService,
        ICategoryService categoryService,
        IUrlRecordService urlRecordService,
        ISettingService settingService,
        ICurrencyService currencyService,
        IRepository<DeliveryDate> deliveryDateRepository)
    {
        _productService = productService;
        _productRepository = productRepository;
        _storeContext = storeContext;
        _workContext = workContext;
        _priceCalculationService = priceCalculationService;
        _pictureService = pictureService;
        _manufacturerService = manufacturerService;
        _categoryService = categoryService;
        _urlRecordService = urlRecordService;
        _settingService = settingService;
        _currencyService = currencyService;
        _deliveryDateRepository = deliveryDateRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns the whole feed as text. Every product triggers several service lookups one after
    /// another, so the run time grows with the product count.
    /// </summary>
    public async Task<string> GenerateFeedXmlAsync()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        var customer = await _workContext.GetCurrentCustomerAsync();
        var settings = await _settingService.LoadSettingAsync<GeneralExportSettings>(store.Id);

        // The property pattern also matches a null settings object, so missing settings and
        // EnableFeed false both give an empty result.
        if (settings is not { EnableFeed: true })
            return string.Empty;

        // 1. Fetch all potential products
        var allProducts = await _productRepository.Table
            .AsNoTracking()
            .Where(p => p.Published && !p.Deleted && p.VisibleIndividually)
            .Select(p => new { p.Id, p.Name, p.ShortDescription, p.FullDescription, p.Sku, p.Gtin, p.DeliveryDateId, p.ProductType })
            .ToListAsync();

        // 2. Filter in-memory for simple ProductType
        var products = allProducts.Where(p => p.ProductType == ProductType.SimpleProduct).ToList();

        // The root carries the xsi and xsd namespace declarations, the store URL without a
        // trailing slash (empty when null) and the generation time in round-trip format.
        var eshopNode = new XElement("eshop",
            new XAttribute(XNamespace.Xmlns + "xsi", XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance")),
            new XAttribute(XNamespace.Xmlns + "xsd", XNamespace.Get("http://www.w3.org/2001/XMLSchema")),
            new XElement("url", store.Url?.TrimEnd('/') ?? ""),
            new XElement("generatedUtc", DateTime.UtcNow.ToString("o"))
        );

        var currencies = await _currencyService.GetAllCurrenciesAsync();
        var eurCurrency = currencies.FirstOrDefault(c => c.CurrencyCode == "EUR");
        // EUR rate relative to the primary currency, in which final prices are calculated.
        // With EUR at 0.04, a price of 250 gives 10.00 EUR. Zero
        // means no EUR price could be derived.
        var eurRate = eurCurrency != null
            ? eurCurrency.Rate
            : 0;

        foreach (var p in products)
        {
            // Re-fetch full product for price calculation
            var productEntity = await _productService.GetProductByIdAsync(p.Id);
            // The store mapping service is resolved from the engine container for each product;
            // products not authorized for the current store are left out of the feed.
            if (!await EngineContext.Current.Resolve<IStoreMappingService>().AuthorizeAsync(productEntity, store.Id))
                continue;
            // Final price for the current customer and store, with no additional charge and with
            // discounts included; only the second tuple element is used.
            var (_, final, _, _) = await _priceCalculationService.GetFinalPriceAsync(productEntity, customer, store, 0, true);
            // Negative results are clamped, so a computed price of -5 is written as 0.00.
            var finalVat = Math.Max(final, 0);
            var priceEurVat = eurRate > 0 ? finalVat * eurRate : 0;

            var url = await _urlRecordService.GetSeNameAsync(productEntity, 0, true, true);
            // The trailing slash on the store URL was trimmed, so exactly one slash separates it
            // from the slug.
            var productUrl = $"{store.Url.TrimEnd('/')}/{url}";

            var pictures = await _pictureService.GetPicturesByProductIdAsync(p.Id);
            // Only the first picture is used; a null URL result becomes an empty imgUrl.
            var (picResultUrl, _) = await _pictureService.GetPictureUrlAsync(pictures.FirstOrDefault());
            var imageUrl = picResultUrl ?? "";

            var manufacturerName = "";
            var mappings = await _manufacturerService.GetProductManufacturersByProductIdAsync(p.Id);
            // Only the first manufacturer mapping counts; with no mapping, or when that
            // manufacturer is not found, the element stays empty.
            var firstMapping = mappings.FirstOrDefault();
            if (firstMapping != null)
            {
                var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(firstMapping.ManufacturerId);
                manufacturerName = manufacturer?.Name ?? "";
            }

            // These defaults apply when the product has no delivery date, the date is not found,
            // or its name is empty.
            var deliveryDateText = "1-2 dny";
            var deliveryInDays = 1;
            if (p.DeliveryDateId > 0)
            {
                var dd = await _deliveryDateRepository.GetByIdAsync(p.DeliveryDateId);
                if (dd != null && !string.IsNullOrEmpty(dd.Name))
                {
                    deliveryDateText = dd.Name;
                    // The day count is read from the name text: a name containing 3 gives 3, else
                    // one containing 5 gives 5, else 1 remains. A name like 3-5 therefore gives 3,
                    // because 3 is tested first, and the name itself is still exported as
                    // deliveryText.
                    if (dd.Name.Contains("3")) deliveryInDays = 3;
                    else if (dd.Name.Contains("5")) deliveryInDays = 5;
                }
            }

            // Short description goes out as plain text with tags removed; entities such as
            // &amp;nbsp; are left as they are.
            var plainShortDesc = StripHtml(p.ShortDescription ?? "");
            
            // Safe CDATA for HTML description
            var htmlDescCData = new XCData(p.FullDescription ?? "");

            // Prices use two decimals and the invariant culture, so 12.5 becomes 12.50 whatever
            // the server locale.
            var productNode = new XElement("product",
                new XElement("name", p.Name),
                new XElement("shortDescription", plainShortDesc),
                new XElement("htmlDescription", htmlDescCData),
                new XElement("url", productUrl),
                new XElement("priceVat", finalVat.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("priceEurVat", priceEurVat.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("deliveryInDays", deliveryInDays),
                new XElement("deliveryText", deliveryDateText),
                new XElement("itemId", p.Id),
                new XElement("imgUrl", imageUrl),
                new XElement("manufacturer", manufacturerName),
                new XElement("sku", p.Sku ?? "")
            );

            // The ean element is appended only when a GTIN is present, so it follows sku.
            if (!string.IsNullOrEmpty(p.Gtin))
            {
                productNode.Add(new XElement("ean", p.Gtin));
            }

            // Each category mapping adds its own categoryText element, so a product in two
            // categories gets two paths; mappings whose category is not found add nothing.
            var categories = await _categoryService.GetProductCategoriesByProductIdAsync(p.Id);
            foreach (var pc in categories)
            {
                var category = await _categoryService.GetCategoryByIdAsync(pc.CategoryId);
                if (category != null)
                {
                    var catText = await BuildCategoryPathAsync(category);
                    if (!string.IsNullOrEmpty(catText))
                        productNode.Add(new XElement("categoryText", catText));
                }
            }

            eshopNode.Add(productNode);
        }

        return new XDocument(new XDeclaration("1.0", "utf-8", null), eshopNode).ToString();
    }

    /// <summary>
    /// Climbs from the given category through its parents, inserting each name at the front, and
    /// stops once a parent lookup returns null. A category Tools whose parent is Garden yields
    /// Garden | Tools.
    /// </summary>
    private async Task<string> BuildCategoryPathAsync(Category category)
    {
        var parts = new System.Collections.Generic.List<string>();
        while (category != null)
        {
            parts.Insert(0, category.Name);
            category = await _categoryService.GetCategoryByIdAsync(category.ParentCategoryId);
        }

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// The non-greedy pattern removes each tag separately, so &lt;p&gt;Hi
    /// &lt;b&gt;there&lt;/b&gt;&lt;/p&gt; becomes Hi there. Null, empty or whitespace input gives
    /// an empty string, and the result is trimmed.
    /// </summary>
    private string StripHtml(string input)
    {
        if (string.IsNullOrWhiteSpace(input)) return string.Empty;
        
        // Simple regex to remove HTML tags
        var noHtml = Regex.Replace(input, "<.*?>", string.Empty);
        return noHtml.Trim();
    }

    #endregion
}
