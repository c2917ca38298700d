/*
 * Builds an XML product offer feed in the Zbozi.cz offer namespace and returns it as an MVC
 * content result. GenerateFeedAsync first picks a store by matching the request host. It loads
 * that store's plugin settings and checks that the feed is enabled and the requested path matches
 * the configured endpoint. It then resolves the feed language and currency, and writes one
 * SHOPITEM per product. GetCategoryTextAsync, ResolveDeliveryDateAsync and StripHtml supply each
 * item's category text, numeric delivery code and plain-text description. No state is kept between
 * requests beyond the injected dependencies.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Microsoft.AspNetCore.Mvc;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services;

public class ZboziCzFeedGeneratorService : IZboziCzFeedGeneratorService
{
    #region Fields

    private readonly IProductService _productService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly IPictureService _pictureService;
    private readonly IManufacturerService _manufacturerService;
    private readonly ICategoryService _categoryService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly ICurrencyService _currencyService;
    private readonly CurrencySettings _currencySettings;
    private readonly IWebHelper _webHelper;
    private readonly IStoreService _storeService;
    /// <summary>
    /// Used only to load the DeliveryDate row linked to a product, whose name
    /// ResolveDeliveryDateAsync maps to a numeric delivery code.
    /// </summary>
    private readonly IRepository<DeliveryDate> _deliveryDateRepository;

    #endregion

    #region Ctor

    public ZboziCzFeedGeneratorService(
        IProductService productService,
        IStoreContext storeContext,
        IWorkContext workContext,
        IPriceCalculationService priceCalculationService,
        IPictureService pictureService,
        IManufacturerService manufacturerService,
        ICategoryService categoryService,
        IUrlRecordService urlRecordService,
        IGenericAttributeService genericAttributeService,
        ISettingService settingService,
        ILocalizationService localizationService,
        ILanguageService languageService,
        ICurrencyService currencyService,
        CurrencySettings currencySettings,
        IWebHelper webHelper,
        IStoreService storeService,
        IRepository<DeliveryDate> deliveryDateRepository)
    {
        _productService = productService;
        _storeContext = storeContext;
        _workContext = workContext;
        _priceCalculationService = priceCalculationService;
        _pictureService = pictureService;
        _manufacturerService = manufacturerService;
        _categoryService = categoryService;
        _urlRecordService = urlRecordService;
        _genericAttributeService = genericAttributeService;
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;
        _currencyService = currencyService;
        _currencySettings = currencySettings;
        _webHelper = webHelper;
        _storeService = storeService;
        _deliveryDateRepository = deliveryDateRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns NotFoundResult when settings are missing, the feed is disabled or the path does not
    /// match; otherwise returns the whole document as text. Only a case-insensitive prefix is
    /// checked: with FeedEndpointName "/zbozicz", expectedPath is "zbozicz" and a path of
    /// "zbozicz.xml" is accepted.
    /// </summary>
    public async Task<IActionResult> GenerateFeedAsync(string path)
    {
        // 1. Resolve store by hostname extracted from the current request URL.
        var currentHost = new Uri(_webHelper.GetThisPageUrl(false)).Host.Replace("www.", "").ToLowerInvariant();

        var allStores = await _storeService.GetAllStoresAsync();
        Store store = null;
        foreach (var s in allStores)
        {
            // A store whose URL is blank or not absolute cannot be compared and is passed over
            // instead of stopping the search.
            if (string.IsNullOrWhiteSpace(s.Url) || !Uri.TryCreate(s.Url.Trim(), UriKind.Absolute, out var sUri))
                continue;
            
            var sHost = sUri.Host.Replace("www.", "").ToLowerInvariant();
            if (currentHost == sHost)
            {
                store = s;
                break;
            }
        }

        // Fallback: use the current store context.
        if (store == null)
            store = await _storeContext.GetCurrentStoreAsync();

        // 2. Load settings.
        var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(store.Id);
        if (settings == null || !settings.EnableFeed)
            return new NotFoundResult();

        var expectedPath = (settings.FeedEndpointName ?? "zbozicz").TrimStart('/');
        // An empty path becomes "zbozicz", so it is accepted only when the configured endpoint is
        // a prefix of that word; with an endpoint of "feed", an empty path yields 404.
        if (string.IsNullOrEmpty(path)) path = "zbozicz";
        if (!path.StartsWith(expectedPath, StringComparison.OrdinalIgnoreCase))
            return new NotFoundResult();

        // 3. Resolve customer.
        var customer = await _workContext.GetCurrentCustomerAsync();

        var langCode = settings.SelectedFeedLanguage ?? "cs";
        var languages = await _languageService.GetAllLanguagesAsync();
        // Falls back from the configured SEO code to the store's default language, then to the
        // first language; languageId becomes 0 only when no language exists at all.
        var language = languages.FirstOrDefault(l => l.UniqueSeoCode.Equals(langCode, StringComparison.OrdinalIgnoreCase))
                       ?? languages.FirstOrDefault(l => l.Id == store.DefaultLanguageId)
                       ?? languages.FirstOrDefault();
        int languageId = language?.Id ?? 0;

        // Currency
        var currencyCode = settings.SelectedFeedCurrency ?? "CZK";
        var currencies = await _currencyService.GetAllCurrenciesAsync(true);
        // Falls back from the configured code to the primary exchange-rate currency, then to the
        // first loaded currency.
        var currency = currencies.FirstOrDefault(c => c.CurrencyCode.Equals(currencyCode, StringComparison.OrdinalIgnoreCase))
                       ?? await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryExchangeRateCurrencyId)
                       ?? currencies.FirstOrDefault();
        // The rate multiplies each price, so a final price of 100 with rate 0.04 gives PRICE_VAT
        // 4.00; a missing, zero or negative rate becomes 1 and leaves prices unconverted.
        decimal exchangeRate = currency?.Rate > 0 ? currency.Rate : 1M;
        // Reassigned from the resolved currency so the CURRENCY element names the currency whose
        // rate was applied.
        currencyCode = currency?.CurrencyCode ?? "CZK";

        // 4. Fetch all visible, published, non-deleted products for this store.
        var products = await _productService.SearchProductsAsync(
            storeId: store.Id,
            visibleIndividuallyOnly: true,
            orderBy: ProductSortingEnum.Position);

        // 5. Build XML.
        XNamespace ns = (XNamespace)"http://www.zbozi.cz/ns/offer/1.0";
        var shopElement = new XElement(ns + "SHOP");

        foreach (var product in products)
        {
            // --- Price calculation ------------------------------------------
            var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(
                product, customer, store, decimal.Zero, true, 1);

            // Prices below 1 are raised to 1 before conversion, so a product priced 0 is listed at
            // 1 × rate.
            var priceInStoreCurrency = finalPrice < 1 ? 1 : finalPrice;
            var priceVat = priceInStoreCurrency * exchangeRate;

            // --- URL --------------------------------------------------------
            var seName = await _urlRecordService.GetSeNameAsync(product, languageId, true, true);
            // Built from the store URL without its trailing slash plus the product's SE name, with
            // no language segment.
            var productUrl = $"{store.Url.TrimEnd('/')}/{seName}";

            // --- Image(s) ---------------------------------------------------
            var pictures = await _pictureService.GetPicturesByProductIdAsync(product.Id);
            // The first picture feeds IMGURL and the second feeds IMGURL_ALTERNATIVE; the ?? ""
            // keeps the element text non-null when no URL comes back.
            var imgUrl = (await _pictureService.GetPictureUrlAsync(pictures.FirstOrDefault(), showDefaultPicture: false)).Url ?? "";
            var imgAltUrl = (await _pictureService.GetPictureUrlAsync(pictures.Skip(1).FirstOrDefault(), showDefaultPicture: false)).Url ?? "";

            // --- Manufacturer -----------------------------------------------
            var manufacturerName = "";
            // Only the first manufacturer mapping is used; its localized name falls back to the
            // plain name.
            var productManufacturers = await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id, false);
            if (productManufacturers.Any())
            {
                var firstManufacturer = productManufacturers.First();
                var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(firstManufacturer.ManufacturerId);
                if (manufacturer != null)
                {
                    manufacturerName = await _localizationService.GetLocalizedAsync(manufacturer, m => m.Name, languageId)
                                       ?? manufacturer.Name;
                }
            }

            // --- Category text (Priority: Product -> Deepest Category -> Global Default) ------------------
            var categoryText = await GetCategoryTextAsync(product, settings);

            // --- Localized name / description ------------------------------
            var productName = await _localizationService.GetLocalizedAsync(product, p => p.Name, languageId) ?? product.Name;
            var description = StripHtml(
                await _localizationService.GetLocalizedAsync(product, p => p.FullDescription, languageId) ?? product.FullDescription ?? "");

            // --- Delivery date from linked DeliveryDate entity ---------------
            var deliveryDate = await ResolveDeliveryDateAsync(product);

            // --- Build item element -----------------------------------------
            var item = new XElement(ns + "SHOPITEM",
                new XElement(ns + "ITEM_ID", product.Id),
                new XElement(ns + "PRODUCTNAME", productName),
                new XElement(ns + "DESCRIPTION", description),
                new XElement(ns + "URL", productUrl),
                new XElement(ns + "PRICE_VAT", priceVat.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement(ns + "CURRENCY", currencyCode),
                new XElement(ns + "DELIVERY_DATE", deliveryDate),
                new XElement(ns + "IMGURL", imgUrl),
                new XElement(ns + "CATEGORYTEXT", categoryText ?? ""));

            // The alternative image and manufacturer appear only when non-blank, while MAX_CPC and
            // EAN are always written, EAN as empty text when the product has no GTIN.
            if (!string.IsNullOrWhiteSpace(imgAltUrl))
                item.Add(new XElement(ns + "IMGURL_ALTERNATIVE", imgAltUrl));

            if (!string.IsNullOrWhiteSpace(manufacturerName))
                item.Add(new XElement(ns + "MANUFACTURER", manufacturerName));

            // Two decimals in invariant culture, so 1.5 becomes "1.50" with a dot whatever the
            // server culture.
            item.Add(new XElement(ns + "MAX_CPC", settings.MaxCpc.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
            item.Add(new XElement(ns + "EAN", product.Gtin ?? ""));

            shopElement.Add(item);
        }

        var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), shopElement);

        return new ContentResult
        {
            Content = doc.ToString(),
            ContentType = "text/xml; charset=utf-8"
        };
    }

    /// <summary>
    /// Returns -1 when no delivery date is linked, the record is missing or its name is blank.
    /// Otherwise the lowercased name is tested against the rules in order, and the first match
    /// wins. "Skladem" gives 0 and "na objednávku 7-14 dní" gives 8. "3-5 dní, skladem" gives 0
    /// because the stock check runs first, and any name containing "24" also gives 0.
    /// </summary>
    private async Task<int> ResolveDeliveryDateAsync(Product product)
    {
        if (product.DeliveryDateId <= 0)
            return -1; // no date → Zbozi.cz decides

        var deliveryDate = await _deliveryDateRepository.GetByIdAsync(product.DeliveryDateId);
        if (deliveryDate == null || string.IsNullOrWhiteSpace(deliveryDate.Name))
            return -1;

        var name = deliveryDate.Name.ToLowerInvariant();

        // Zbozi.cz DELIVERY_DATE: 0=skladem, 1=1-3 dny, 4=3-5 dní, 8=7-14 dní/na objednávku, 30=expedice do 30 dní
        if (name.Contains("sklad") || name.Contains("24"))
            return 0;

        // Each range pattern accepts a hyphen or an en dash with optional spaces, so "1 – 3 dny"
        // and "1-2 dny" both give 1; "do 30 dní" does not match "do 3\b" and falls through to 30.
        if (Regex.IsMatch(name, @"1\s*[-–]\s*3") || Regex.IsMatch(name, @"1\s*[-–]\s*2") || Regex.IsMatch(name, @"do 3\b"))
            return 1;

        if (Regex.IsMatch(name, @"3\s*[-–]\s*5") || Regex.IsMatch(name, @"4\s*[-–]\s*7") || name.Contains("týden"))
            return 4;

        if (Regex.IsMatch(name, @"7\s*[-–]\s*14") || name.Contains("na objednáv"))
            return 8;

        if (name.Contains("30"))
            return 30;

        return -1;
    }

    /// <summary>
    /// Priority is a non-blank product attribute first, then the deepest category attribute found,
    /// then the settings default or an empty string. Breadcrumb index is treated as depth, with the
    /// root at 0. For Home &gt; Electronics &gt; Phones, an attribute on Phones (index 2) beats one
    /// on Electronics (index 1). Because the comparison is strict, the first category seen keeps a
    /// tie at equal depth.
    /// </summary>
    private async Task<string?> GetCategoryTextAsync(Product product, ZboziCzXMLFeedSettings settings)
    {
        // 1. Check Product-level attribute first
        var productCategory = await _genericAttributeService.GetAttributeAsync<string>(product, ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName);
        if (!string.IsNullOrWhiteSpace(productCategory))
            return productCategory;

        var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(product.Id, false);
        // A product with no category mappings goes straight to the default without any breadcrumb
        // lookups.
        if (!productCategories.Any())
            return settings.DefaultCategoryName ?? "";

        string? selectedCategory = null;
        int maxDepth = -1;

        foreach (var pc in productCategories)
        {
            var category = await _categoryService.GetCategoryByIdAsync(pc.CategoryId);
            // Mappings whose category cannot be loaded are skipped, not treated as an error.
            if (category is null) continue;

            var breadcrumb = await _categoryService.GetCategoryBreadCrumbAsync(category);
            for (int i = 0; i < breadcrumb.Count; i++)
            {
                var bc = breadcrumb[i];
                var text = await _genericAttributeService.GetAttributeAsync<string>(bc, ZboziCzXMLFeedDefaults.ZboziCzCategoryCategoryAttributeName);
                
                if (!string.IsNullOrWhiteSpace(text) && i > maxDepth)
                {
                    maxDepth = i;
                    selectedCategory = text;
                }
            }
        }

        // Falls back to the default also when mappings exist but no category in any breadcrumb
        // carries the attribute.
        return string.IsNullOrWhiteSpace(selectedCategory) ? (settings.DefaultCategoryName ?? "") : selectedCategory;
    }

    /// <summary>
    /// Blank input gives an empty string, and the result is trimmed, so " &lt;b&gt;Hi&lt;/b&gt; "
    /// becomes "Hi"; because . does not match a newline, a tag spanning lines is left in place.
    /// </summary>
    private string StripHtml(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return string.Empty;

        // Lazy match removes each tag separately; entities like "&amp;" are left as they are.
        return Regex.Replace(input, @"<.*?>", string.Empty).Trim();
    }

    #endregion
}
