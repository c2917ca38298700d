/*
 * Builds the XML product feed for the current store and returns it as a string.
 * GenerateFeedXmlAsync loads the store's XMLFeedsSettings and returns an empty string when the
 * feed is disabled. Otherwise it picks a feed language and loads published, individually visible
 * simple products. For each product, BuildProductElementAsync gathers localized texts, a
 * primary-currency and a euro price, the first picture, the first manufacturer, delivery text with
 * a day count, and category paths through the helper methods. The product helpers query services
 * once per product, and category paths add one lookup per ancestor.
 */
using System.Globalization;
using System.Xml.Linq;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Data;
using Nop.Services.Directory;
using Nop.Core.Domain.Shipping;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.Settings;
using Fendalia.Plugin.Misc.XMLFeeds.Presentation.Models;
using Fendalia.Plugin.Misc.XMLFeeds.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Nop.Core.Domain.Directory;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Stores;
using IPriceCalculationService = Nop.Services.Catalog.IPriceCalculationService;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services.Implementations;

public class GeneralFeedService : IGeneralFeedService
{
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
    private readonly ILanguageService _languageService;
    private readonly ILocalizationService _localizationService;
    private readonly CurrencySettings _currencySettings;
    private readonly ILogger _logger;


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
        IRepository<DeliveryDate> deliveryDateRepository,
        ILanguageService languageService,
        ILocalizationService localizationService,
        CurrencySettings currencySettings,
        ILogger logger)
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
        _languageService = languageService;
        _localizationService = localizationService;
        _currencySettings = currencySettings;
        _logger = logger;
    }

    /// <summary>
    /// Products are emitted in the order LoadProductsAsync returns them, each as a child of the
    /// eshop root after the url and generatedUtc elements.
    /// </summary>
    public async Task<string> GenerateFeedXmlAsync()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        var customer = await _workContext.GetCurrentCustomerAsync();

        var settings = await _settingService.LoadSettingAsync<XMLFeedsSettings>(store.Id);
        if (settings == null || !settings.EnableFeed)
            return string.Empty;

        // The language is resolved once and reused for every localized name, description, category
        // path and SEO slug in the feed.
        var languageId = await GetFeedLanguageIdAsync(store.Id, settings); 
        
        var products = await LoadProductsAsync();
        var eurRate = await GetEuroRateAsync();

        XNamespace xsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        XNamespace xsdNamespace = "http://www.w3.org/2001/XMLSchema";

        var root = new XElement("eshop",
            new XAttribute(XNamespace.Xmlns + "xsi", xsiNamespace),
            new XAttribute(XNamespace.Xmlns + "xsd", xsdNamespace),
            new XElement("url", store.Url?.TrimEnd('/') ?? ""),
            new XElement("generatedUtc", DateTime.UtcNow.ToString("o")));

        foreach (var p in products)
        {
            var productElement = await BuildProductElementAsync(
                p: p,
                store,
                customer,
                languageId,
                eurRate);

            root.Add(productElement);
        }

        // The declaration asks for UTF-8, version 1.0 and no standalone attribute.
        var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        return doc.ToString();
    }

    private async Task<int> GetFeedLanguageIdAsync(int storeId, XMLFeedsSettings settings)
    {
        var languages = await _languageService.GetAllLanguagesAsync(false, storeId);

        // The setting's language code is matched case-insensitively against UniqueSeoCode among
        // the store's published languages. A null or unknown code falls back to the first listed
        // language, and the result is 0 when the store has none.
        var language =
            languages.FirstOrDefault(l =>
                l.UniqueSeoCode.Equals(settings.FeedLanguage, StringComparison.OrdinalIgnoreCase))
            ?? languages.FirstOrDefault();

        return language?.Id ?? 0;
    }

    private async Task<List<ProductFeedItem>> LoadProductsAsync()
    {
        // Published, not-deleted and individually visible products are filtered in the database
        // and projected to the few fields the feed needs. The simple-product filter runs in memory
        // after materializing.
        return (await _productRepository.Table
                .AsNoTracking()
                .Where(p => p.Published && !p.Deleted && p.VisibleIndividually)
                .Select(p => new ProductFeedItem
                {
                    Id = p.Id,
                    DeliveryDateId = p.DeliveryDateId,
                    ProductType = p.ProductType,
                    Sku = p.Sku,
                    Gtin = p.Gtin
                })
                .ToListAsync())
            .Where(p => p.ProductType == ProductType.SimpleProduct)
            .ToList();
    }


    // ---------- PRODUCT ELEMENT ----------

    private async Task<XElement> BuildProductElementAsync(ProductFeedItem p, global::Nop.Core.Domain.Stores.Store store,
        global::Nop.Core.Domain.Customers.Customer customer, int languageId, decimal eurRate)
    {
        // Full entity reload is needed because localization, pricing and SEO services take a
        // Product, not the lightweight ProductFeedItem.
        var product = await _productService.GetProductByIdAsync(p.Id);

        var (name, shortDesc, fullDesc) =
            await GetLocalizedProductDataAsync(product, languageId);

        var (priceVat, priceEur) =
            await GetProductPriceAsync(product, customer, store);

        var image = await GetProductImageAsync(p.Id);
        var manufacturer = await GetManufacturerAsync(p.Id, languageId);

        var (deliveryDays, deliveryText) =
            await GetDeliveryDataAsync(p.DeliveryDateId, languageId);

        var categories = await GetCategoriesAsync(p.Id, languageId);

        var productSeo =
            await _urlRecordService.GetSeNameAsync(product, languageId, returnDefaultValue: true);

        var productUrl = $"{store.Url.TrimEnd('/')}/{productSeo}";

        // Prices use invariant "F2", so 1234.5 becomes "1234.50" with a dot whatever the server
        // culture. The full description goes into CDATA so its HTML stays unescaped, while the
        // short description has its tags stripped.
        var element = new XElement("product",
            new XElement("name", name),
            new XElement("shortDescription", StripHtml(shortDesc ?? "")),
            new XElement("htmlDescription", new XCData(fullDesc ?? "")),
            new XElement("url", productUrl),
            new XElement("priceVat", priceVat.ToString("F2", CultureInfo.InvariantCulture)),
            new XElement("priceEurVat", priceEur.ToString("F2", CultureInfo.InvariantCulture)),
            new XElement("deliveryInDays", deliveryDays),
            new XElement("deliveryText", deliveryText),
            new XElement("itemId", p.Id),
            new XElement("imgUrl", image),
            new XElement("manufacturer", manufacturer),
            new XElement("sku", p.Sku ?? "")
        );

        // An ean element appears only for a non-blank GTIN. Every category path becomes its own
        // categoryText element.
        if (!string.IsNullOrWhiteSpace(p.Gtin))
            element.Add(new XElement("ean", p.Gtin));

        foreach (var cat in categories)
            element.Add(new XElement("categoryText", cat));

        return element;
    }

    // ---------- DATA HELPERS ----------

    private async Task<(string name, string shortDesc, string fullDesc)> GetLocalizedProductDataAsync(Product p,
        int languageId)
    {
        var name = await _localizationService.GetLocalizedAsync(p, x => x.Name, languageId);
        var shortDesc = await _localizationService.GetLocalizedAsync(p, x => x.ShortDescription, languageId);
        var fullDesc = await _localizationService.GetLocalizedAsync(p, x => x.FullDescription, languageId);

        // Null localized values become empty strings, so the XML elements are written empty rather
        // than omitted.
        return (name ?? "", shortDesc ?? "", fullDesc ?? "");
    }

    private async Task<(decimal priceVat, decimal priceEur)> GetProductPriceAsync(
        Product p,
        global::Nop.Core.Domain.Customers.Customer c,
        global::Nop.Core.Domain.Stores.Store store)
    {
        await _logger.InformationAsync(
            $"[FEED][PRICE] START productId={p.Id}, storeId={store.Id}, storeUrl={store.Url}");

        // Only the second tuple item, the final price including discounts for quantity 1 with no
        // extra charge, is used.
        var (_, pricePrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(
            p, c, store,
            additionalCharge: 0,
            includeDiscounts: true,
            quantity: 1);

        // Negative results are clamped, so -5 becomes 0.
        var priceInPrimaryCurrency = Math.Max(pricePrice, 0);

        await _logger.InformationAsync(
            $"[FEED][PRICE] GetFinalPriceAsync -> rawPrice={pricePrice}, normalized={priceInPrimaryCurrency}");

        var eurCurrency = await _currencyService.GetCurrencyByCodeAsync("EUR");

        // Currency not found → FATAL for SK
        if (eurCurrency == null)
        {
            await _logger.ErrorAsync("[FEED][PRICE] EUR currency NOT FOUND");
            // Without an EUR currency, both returned values are the primary-currency price.
            return (priceInPrimaryCurrency, priceInPrimaryCurrency);
        }

        await _logger.InformationAsync(
            $"[FEED][PRICE] EUR currency found: Id={eurCurrency.Id}, Rate={eurCurrency.Rate}");

        decimal priceInEur;

        try
        {
            // A conversion exception is logged, and again the primary-currency price is returned
            // for both values.
            priceInEur = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(
                priceInPrimaryCurrency,
                eurCurrency);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync(
                $"[FEED][PRICE] ConvertFromPrimaryStoreCurrencyAsync FAILED, value={priceInPrimaryCurrency}",
                ex);

            return (priceInPrimaryCurrency, priceInPrimaryCurrency);
        }

        await _logger.InformationAsync(
            $"[FEED][PRICE] Converted CZK -> EUR = {priceInEur}");

        // SK STORE → EUR ONLY
        if (store.Url?.Contains(".sk", StringComparison.OrdinalIgnoreCase) ?? false)
        {
            await _logger.InformationAsync(
                "[FEED][PRICE] SK STORE detected -> using EUR for BOTH priceVat and priceEurVat");

            // The check matches ".sk" anywhere in the store Url, case-insensitively. A match makes
            // both feed prices the euro amount.
            return (priceInEur, priceInEur);
        }

        // CZ STORE → keep CZK for priceVat
        await _logger.InformationAsync(
            "[FEED][PRICE] CZ STORE detected -> priceVat=CZK, priceEurVat=EUR");

        // Any other store keeps the primary-currency price in priceVat and the euro price in
        // priceEurVat.
        return (priceInPrimaryCurrency, priceInEur);
    }


    private async Task<string> GetProductImageAsync(int productId)
    {
        // Only the first picture in the service's returned order is used. A null URL becomes an
        // empty string.
        var pictures = await _pictureService.GetPicturesByProductIdAsync(productId);
        var first = pictures.FirstOrDefault();
        return (await _pictureService.GetPictureUrlAsync(first)).Url ?? "";
    }

    private async Task<string> GetManufacturerAsync(int productId, int languageId)
    {
        // Only the first manufacturer mapping counts. A missing mapping or manufacturer yields an
        // empty string.
        var map = (await _manufacturerService.GetProductManufacturersByProductIdAsync(productId)).FirstOrDefault();
        if (map == null)
            return "";

        var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(map.ManufacturerId);
        if (manufacturer == null)
            return "";

        return await _localizationService.GetLocalizedAsync(manufacturer, x => x.Name, languageId);
    }

    private async Task<(int days, string text)> GetDeliveryDataAsync(int deliveryDateId, int languageId)
    {
        int days = 0;
        string text = "";

        // An id of zero or less, a missing record or a blank localized name all return 0 days with
        // whatever text was found.
        if (deliveryDateId <= 0)
            return (days, text);

        var dd = await _deliveryDateRepository.GetByIdAsync(deliveryDateId);
        if (dd == null)
            return (days, text);

        text = await _localizationService.GetLocalizedAsync(dd, x => x.Name, languageId);

        if (string.IsNullOrWhiteSpace(text))
            return (days, text);

        // The first run of digits is taken as the day count, so "3-5 days" gives 3. Text without
        // digits gives 0.
        var match = Regex.Matches(text, @"\d+");
        if (match.Count > 0)
        {
            days = int.Parse(match[0].Value);
        }
        else
        {
            days = 0;
        }

        return (days, text);
    }


    private async Task<List<string>> GetCategoriesAsync(int productId, int languageId)
    {
        var list = new List<string>();

        // Each category assigned to the product yields one full path. Categories that cannot be
        // loaded, or whose path is blank, are left out.
        foreach (var pc in await _categoryService.GetProductCategoriesByProductIdAsync(productId))
        {
            var cat = await _categoryService.GetCategoryByIdAsync(pc.CategoryId);
            if (cat != null)
            {
                var path = await BuildCategoryPathAsync(cat, languageId);
                if (!string.IsNullOrWhiteSpace(path))
                    list.Add(path);
            }
        }

        return list;
    }

    private async Task<string> BuildCategoryPathAsync(Category category, int languageId)
    {
        var parts = new List<string>();

        // The loop walks up through ParentCategoryId and inserts each name at the front, stopping
        // when a parent lookup returns null. Electronics containing Phones yields "Electronics |
        // Phones".
        while (category != null)
        {
            var name = await _localizationService.GetLocalizedAsync(category, x => x.Name, languageId);
            parts.Insert(0, name);
            category = await _categoryService.GetCategoryByIdAsync(category.ParentCategoryId);
        }

        return string.Join(" | ", parts);
    }


    private async Task<decimal> GetEuroRateAsync()
    {
        var currencies = await _currencyService.GetAllCurrenciesAsync(false);

        // The currency code is matched exactly here, so only "EUR" in uppercase is found.
        var eur = currencies.FirstOrDefault(c => c.CurrencyCode == "EUR");
        var primary = currencies.FirstOrDefault(c => c.Id == _currencySettings.PrimaryStoreCurrencyId);

        // 0 signals that EUR or the primary currency is missing, and 1 means the primary currency
        // is EUR itself.
        if (eur == null || primary == null)
            return 0;

        if (primary.Id == eur.Id)
            return 1m;

        // Rates are taken relative to the same base, so a primary rate of 1 and a EUR rate of 0.04
        // give 0.04 euros per primary unit.
        return (eur.Rate / primary.Rate);
    }


    private string StripHtml(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return string.Empty;

        // The non-greedy pattern removes each tag separately, so "<p>Hi <b>there</b></p>" becomes
        // "Hi there".
        return Regex.Replace(input, "<.*?>", string.Empty).Trim();
    }
}
