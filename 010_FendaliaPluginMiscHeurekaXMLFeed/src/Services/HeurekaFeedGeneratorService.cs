/*
 * Builds a product XML feed for one store on request. GenerateFeedAsync finds the store from the
 * request host and loads that store's feed settings. It answers 404 when the feed is off or the
 * path does not match. It then picks the feed language and currency once, drops products excluded
 * by product or category flags held in generic attributes, and turns each remaining product into a
 * SHOPITEM element under a SHOP root. Each item is built from the price, URL slug, picture,
 * manufacturer, category text and delivery date lookups, all using the store, language and
 * currency resolved for this request.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Data;
using Nop.Core.Domain.Shipping;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Services;

public class HeurekaFeedGeneratorService : IHeurekaFeedGeneratorService
{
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
    private readonly global::Nop.Core.Domain.Directory.CurrencySettings _currencySettings;
    private readonly IWebHelper _webHelper;
    private readonly IStoreService _storeService;
    /// <summary>
    /// Delivery dates are read straight from the repository by id rather than through a service.
    /// </summary>
    private readonly IRepository<DeliveryDate> _deliveryDateRepository;

    public HeurekaFeedGeneratorService(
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
        global::Nop.Core.Domain.Directory.CurrencySettings currencySettings,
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

    public async Task<IActionResult> GenerateFeedAsync(string path)
    {
        // The store is resolved first because the settings are loaded per store id.
        var store = await ResolveStoreAsync();
        var settings = await _settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(store.Id);
        // A missing or disabled feed gives the same 404 as a wrong path, so the endpoint looks
        // absent either way.
        if (settings == null || !settings.EnableFeed)
        {
            return new NotFoundResult();
        }

        if (!IsValidPath(path, settings))
        {
            return new NotFoundResult();
        }

        var customer = await _workContext.GetCurrentCustomerAsync();
        // Language and currency are resolved once here and then passed to every item, so all items
        // share them.
        var languageId = await ResolveLanguageIdAsync(store, settings);
        var currency = await ResolveCurrencyAsync(settings);

        var products = await LoadProductsAsync(store.Id);

        var root = CreateRootElement();
        // Items are written in the order the product search returned them.
        foreach (var product in products)
        {
            var shopItem = await CreateShopItemAsync(product, customer, store, settings, languageId, currency);
            root.Add(shopItem);
        }

        return new ContentResult
        {
            Content = new XDocument(new XDeclaration("1.0", "utf-8", null), root).ToString(),
            ContentType = "text/xml",
            StatusCode = StatusCodes.Status200OK
        };
    }

    private async Task<Store> ResolveStoreAsync()
    {
        // A page URL that does not parse as absolute falls back to the store context's current
        // store.
        if (!Uri.TryCreate(_webHelper.GetThisPageUrl(false), UriKind.Absolute, out var currentUri))
        {
            return await _storeContext.GetCurrentStoreAsync();
        }

        var currentHost = currentUri.Host;
        currentHost = currentHost.Replace("www.", "");
        currentHost = currentHost.ToLowerInvariant();

        var stores = await _storeService.GetAllStoresAsync();
        foreach (var store in stores)
        {
            // Stores with an empty or unparsable URL are skipped, and the first store whose
            // normalised host matches wins. With no match, the store context decides.
            if (!string.IsNullOrWhiteSpace(store.Url) &&
                Uri.TryCreate(store.Url.Trim(), UriKind.Absolute, out var storeUri) &&
                storeUri.Host.Replace("www.", "").ToLowerInvariant() == currentHost)
            {
                return store;
            }
        }

        return await _storeContext.GetCurrentStoreAsync();
    }

    private bool IsValidPath(string path, HeurekaXMLFeedSettings settings)
    {
        // The check is a case-insensitive prefix test: with the default name "heureka", both
        // "heureka.xml" and "Heureka/feed" pass. An empty path is treated as "heureka", and an
        // empty endpoint name matches any path.
        var expected = (settings.FeedEndpointName ?? "heureka").TrimStart('/');
        if (string.IsNullOrEmpty(path))
        {
            path = "heureka";
        }

        return path.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
    }

    private async Task<int> ResolveLanguageIdAsync(Store store, HeurekaXMLFeedSettings settings)
    {
        var languages = await _languageService.GetAllLanguagesAsync();
        // The fallback chain is the configured SEO code (default "cs"), then the store's default
        // language, then the first language. The result is 0 when no languages exist.
        var code = settings.SelectedFeedLanguage ?? "cs";
        var selected = languages.FirstOrDefault(l => l.UniqueSeoCode.Equals(code, StringComparison.OrdinalIgnoreCase))
                      ?? languages.FirstOrDefault(l => l.Id == store.DefaultLanguageId)
                      ?? languages.FirstOrDefault();
        return selected?.Id ?? 0;
    }

    private async Task<(string Code, decimal Rate)> ResolveCurrencyAsync(HeurekaXMLFeedSettings settings)
    {
        // Passing true includes hidden currencies, so a currency can be chosen for the feed
        // without being shown in the shop.
        var currencies = await _currencyService.GetAllCurrenciesAsync(true);
        var code = settings.SelectedFeedCurrency ?? "CZK";
        var selected = currencies.FirstOrDefault(c => c.CurrencyCode.Equals(code, StringComparison.OrdinalIgnoreCase));
        // An unknown code falls back to the primary exchange rate currency, then to the first
        // currency in the list.
        if (selected == null)
        {
            var primary = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryExchangeRateCurrencyId);
            selected = primary ?? currencies.FirstOrDefault();
        }

        var codeOut = selected?.CurrencyCode ?? "CZK";
        // A zero or negative rate is treated as 1 so prices are never zeroed or negated. With no
        // currency at all, the code becomes "CZK".
        var rate = selected != null && selected.Rate > 0 ? selected.Rate : 1;
        return (codeOut, rate);
    }

    private async Task<IList<Product>> LoadProductsAsync(int storeId)
    {
        // All individually visible products of the store are loaded in a single page, and the
        // filtering below runs once for each of them.
        var allProducts = await _productService.SearchProductsAsync(storeId: storeId, pageSize: int.MaxValue, visibleIndividuallyOnly: true);
        var result = new List<Product>();

        foreach (var product in allProducts)
        {
            // The two flags read as false when the attribute is absent, so products are included
            // by default.
            var isBazar = await _genericAttributeService.GetAttributeAsync<bool>(product, HeurekaXMLFeedDefaults.HeurekaProductBazarAttributeName);
            var disabled = await _genericAttributeService.GetAttributeAsync<bool>(product, HeurekaXMLFeedDefaults.HeurekaProductDisableInFeedAttributeName);
            if (isBazar || disabled)
            {
                continue;
            }

            // A product is dropped when any of its categories, or any category in that category's
            // breadcrumb, carries the disable flag. Mappings whose category record is missing are
            // ignored.
            var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(product.Id);
            var categoryDisabled = false;
            foreach (var productCategory in productCategories)
            {
                var category = await _categoryService.GetCategoryByIdAsync(productCategory.CategoryId);
                if (category == null)
                {
                    continue;
                }

                var breadcrumb = await _categoryService.GetCategoryBreadCrumbAsync(category);
                foreach (var crumb in breadcrumb)
                {
                    var disableAttr = await _genericAttributeService.GetAttributeAsync<bool>(crumb, HeurekaXMLFeedDefaults.HeurekaCategoryDisableInFeedAttributeName);
                    if (!disableAttr)
                    {
                        continue;
                    }

                    categoryDisabled = true;
                    break;
                }

                // The scan stops at the first disabled category, because one is enough to exclude
                // the product.
                if (categoryDisabled)
                {
                    break;
                }
            }

            if (!categoryDisabled)
            {
                result.Add(product);
            }
        }

        return result;
    }

    private XElement CreateRootElement()
    {
        // Only namespace declarations are added to the root, and no element in the feed uses these
        // prefixes.
        var xsi = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
        var xsd = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
        return new XElement("SHOP",
            new XAttribute(XNamespace.Xmlns + "xsi", xsi),
            new XAttribute(XNamespace.Xmlns + "xsd", xsd));
    }

    private async Task<XElement> CreateShopItemAsync(Product product, global::Nop.Core.Domain.Customers.Customer customer, Store store,
        HeurekaXMLFeedSettings settings, int languageId, (string Code, decimal Rate) currency)
    {
        // The final price is taken for quantity 1 with no extra charge and with discounts
        // included. Only the second value of the returned tuple is kept.
        var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, customer, store, 0m, true, 1);
        // Prices below 1 are raised to 1 before conversion. For example, a final price of 120 at
        // rate 0.04 gives 4.80, and 0.40 at rate 25 gives 25.00.
        var price = Math.Max(finalPrice, 1m) * currency.Rate;

        var seName = await _urlRecordService.GetSeNameAsync(product, languageId);
        var url = store.Url.TrimEnd('/') + "/" + seName;

        var pictures = await _pictureService.GetPicturesByProductIdAsync(product.Id);
        // The first two pictures are requested without the default placeholder, and a null URL
        // becomes an empty string.
        var mainImage = (await _pictureService.GetPictureUrlAsync(pictures.FirstOrDefault(), showDefaultPicture: false)).Url ?? "";
        var altImage = (await _pictureService.GetPictureUrlAsync(pictures.Skip(1).FirstOrDefault(), showDefaultPicture: false)).Url ?? "";
        var manufacturerName = await ResolveManufacturerAsync(product, languageId);
        var category = await GetCategoryTextAsync(product, settings);

        // A null localized value falls back to the product's own name. The description below is
        // handled the same way.
        var name = await _localizationService.GetLocalizedAsync(product, p => p.Name, languageId);
        if (name == null)
        {
            name = product.Name;
        }

        var description = await _localizationService.GetLocalizedAsync(product, p => p.FullDescription, languageId);
        if (description == null)
        {
            description = product.FullDescription;
        }

        // Tags are stripped only after localization, so localized descriptions are cleaned too.
        description = StripHtml(description);

        // These elements are always written, even when empty, as CATEGORYTEXT and EAN can be. Both
        // prices are formatted with two decimals in the invariant culture, so the separator is
        // always a dot.
        var item = new XElement("SHOPITEM",
            new XElement("ITEM_ID", product.Id),
            new XElement("PRODUCTNAME", name),
            new XElement("DESCRIPTION", description),
            new XElement("URL", url),
            new XElement("PRICE_VAT", price.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
            new XElement("CURRENCY", currency.Code),
            new XElement("IMGURL", mainImage),
            new XElement("CATEGORYTEXT", category ?? ""),
            new XElement("HEUREKA_CPC", settings.MaxCpc.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
            new XElement("EAN", product.Gtin ?? "")
        );

        // Optional elements are appended after the fixed ones, and only when they have a value.
        var deliveryDays = await ResolveHeurekaDeliveryDateAsync(product, languageId);
        if (deliveryDays.HasValue)
        {
            item.Add(new XElement("DELIVERY_DATE", deliveryDays.Value));
        }

        if (!string.IsNullOrWhiteSpace(altImage))
        {
            item.Add(new XElement("IMGURL_ALTERNATIVE", altImage));
        }

        if (!string.IsNullOrWhiteSpace(manufacturerName))
        {
            item.Add(new XElement("MANUFACTURER", manufacturerName));
        }

        return item;
    }
    private async Task<int?> ResolveHeurekaDeliveryDateAsync(Product product, int languageId)
    {
        // An id of zero or below means the product has no delivery date, so the element is
        // omitted.
        if (product.DeliveryDateId <= 0)
        {
            return null;
        }

        var dd = await _deliveryDateRepository.GetByIdAsync(product.DeliveryDateId);
        if (dd == null)
        {
            return null;
        }

        // The localized name is lowercased so that the keyword checks below are case-insensitive.
        var localized = await _localizationService.GetLocalizedAsync(dd, d => d.Name, languageId) ?? "";
        localized = localized.ToLowerInvariant();

        // Pokud obsahuje číslo, vytáhneme ho. 
        var match = Regex.Match(localized, @"\d+");
        // Only the first run of digits counts, so "2-3 days" gives 2. Values up to 30 are returned
        // as they are, and anything larger becomes 31.
        if (match.Success && int.TryParse(match.Value, out int days))
        {
            if (days <= 3) return days;
            if (days <= 7) return days;
            if (days <= 14) return days;
            if (days <= 30) return days;
            return 31;
        }

        // Nejsou žádná čísla? Zkusíme klíčová slova
        if (localized.Contains("objed") || localized.Contains("dotaz"))
        {
            // A name with no digits but one of these keywords is reported as 30 days.
            return 30;
        }

        // Names with neither a number nor a keyword give null, and the delivery element is left
        // out.
        return null;
    }

    private async Task<string> ResolveManufacturerAsync(Product product, int languageId)
    {
        // Only the first product–manufacturer mapping, in the order the service returns them, is
        // used. With no mapping or no record, the result is "".
        var productManufacturers = await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id);
        if (!productManufacturers.Any())
        {
            return "";
        }

        var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(productManufacturers.First().ManufacturerId);
        if (manufacturer == null)
        {
            return "";
        }

        // A null localized name falls back to the manufacturer's own name.
        return await _localizationService.GetLocalizedAsync(manufacturer, m => m.Name, languageId) ?? manufacturer.Name;
    }

    private async Task<string> GetCategoryTextAsync(Product product, HeurekaXMLFeedSettings settings)
    {
        // Category text set directly on the product overrides everything derived from its
        // categories.
        var productAttribute = await _genericAttributeService.GetAttributeAsync<string>(product, HeurekaXMLFeedDefaults.HeurekaProductCategoryAttributeName);
        if (!string.IsNullOrWhiteSpace(productAttribute))
        {
            return productAttribute;
        }

        var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(product.Id);
        // A product without categories gets the default category name from the settings, or ""
        // when that is unset.
        if (!productCategories.Any())
        {
            return settings.DefaultCategoryName ?? "";
        }

        // selected and depth track the best candidate so far. Starting depth at -1 lets a match at
        // index 0 qualify.
        string selected = null;
        var depth = -1;

        foreach (var productCategory in productCategories)
        {
            var category = await _categoryService.GetCategoryByIdAsync(productCategory.CategoryId);
            if (category == null)
            {
                continue;
            }

            var breadcrumb = await _categoryService.GetCategoryBreadCrumbAsync(category);
            for (var i = 0; i < breadcrumb.Count; i++)
            {
                var candidate = await _genericAttributeService.GetAttributeAsync<string>(breadcrumb[i], HeurekaXMLFeedDefaults.HeurekaCategoryCategoryAttributeName);
                if (string.IsNullOrWhiteSpace(candidate))
                {
                    continue;
                }

                // Only a deeper match replaces the current one; ties keep the first found. For
                // example, with the breadcrumb [A, B, C] tagged on A and C, C wins at index 2, and
                // a later category tagged at index 2 does not replace it.
                if (i <= depth)
                {
                    continue;
                }

                depth = i;
                selected = candidate;
            }
        }

        // When no breadcrumb entry is tagged, the settings default is used, or "" when that is
        // unset.
        return selected ?? settings.DefaultCategoryName ?? "";
    }

    private string StripHtml(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return string.Empty;
        }

        // The non-greedy pattern removes each tag separately and keeps the text between tags, so
        // "<p>Mug <b>XL</b></p>" becomes "Mug XL". Entities are left as they are.
        return Regex.Replace(input, "<.*?>", string.Empty).Trim();
    }
}
