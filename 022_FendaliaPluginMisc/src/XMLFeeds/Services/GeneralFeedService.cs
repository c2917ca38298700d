/*
 * Builds the product XML feed for the current store. GenerateFeedXmlAsync loads the store's feed
 * settings and picks a feed language. It then reads the qualifying product list once and the EUR
 * rate once, and asks BuildProductElementAsync for one product element per item. Separate helpers
 * fill each element with localized texts, price, first picture, first manufacturer, delivery time
 * and category paths, and each helper runs its own service lookups for every product. The result
 * is returned as XML text with an eshop root holding the store url, a UTC timestamp and the
 * products.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Fendalia.Plugin.Misc.XMLFeeds.Models;
using Microsoft.EntityFrameworkCore;
using Nop.Core;
using Nop.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using System.Runtime;
using Nop.Core.Domain.Shipping;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services;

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
        ILocalizationService localizationService)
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
    }

    /// <summary>
    /// Returns an empty string, not an empty document, when settings are missing or the feed is
    /// disabled. The language id, product list and EUR rate are resolved once here and reused for
    /// every product.
    /// </summary>
    public async Task<string> GenerateFeedXmlAsync()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        var customer = await _workContext.GetCurrentCustomerAsync();

        var settings = await _settingService
            .LoadSettingAsync<XMLFeedsSettings>(store.Id);

        if (settings == null || !settings.EnableFeed)
            return string.Empty;

        // zisti ID jazyka podla SeoCode
        var languageId = await GetFeedLanguageIdAsync(store.Id, settings);

        // --- načítanie produktov ---
        var products = await LoadProductsAsync();

        var eurRate = await GetEuroRateAsync();

        XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
        XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
        // A trailing "/" is dropped from the store url, and it becomes an empty element when Url
        // is null. generatedUtc uses the round-trip "o" format.
        var root = new XElement("eshop",
        new XAttribute(XNamespace.Xmlns + "xsi", xsi),
        new XAttribute(XNamespace.Xmlns + "xsd", xsd),
        new XElement("url", store.Url?.TrimEnd('/') ?? ""),
        new XElement("generatedUtc", DateTime.UtcNow.ToString("o")));

        // Products are processed one after another, so output order follows the list from
        // LoadProductsAsync.
        foreach (var p in products)
        {
            var productElement = await BuildProductElementAsync(
                p,
                store,
                customer,
                languageId,
                eurRate);

            root.Add(productElement);
        }

        var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        return doc.ToString();
    }

    /// <summary>
    /// Picks the language whose UniqueSeoCode equals settings.FeedLanguage ignoring case, so "SK"
    /// matches "sk". A null or unmatched FeedLanguage falls back to the first language returned for
    /// the store, and 0 is returned when the store has none.
    /// </summary>
    private async Task<int> GetFeedLanguageIdAsync(
int storeId,
XMLFeedsSettings settings)
    {
        var languages = await _languageService.GetAllLanguagesAsync(false, storeId);

        var language =
            languages.FirstOrDefault(l =>
                l.UniqueSeoCode.Equals(settings.FeedLanguage, StringComparison.OrdinalIgnoreCase))
            ?? languages.FirstOrDefault();

        return language?.Id ?? 0;
    }

    /// <summary>
    /// Filtering on Published, Deleted and VisibleIndividually runs in the database, and only five
    /// columns are projected. The SimpleProduct check runs in memory after ToListAsync, so products
    /// of other types are read and then dropped.
    /// </summary>
    private async Task<List<ProductFeedItem>> LoadProductsAsync()
    {
        return
            (await _productRepository.Table
                .AsNoTracking()
                .Where(p =>
                    p.Published &&
                    !p.Deleted &&
                    p.VisibleIndividually)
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

    /// <summary>
    /// Reloads the full Product by id because the projected item lacks the fields that the URL,
    /// localization and price services take. Prices are written with two decimals and a dot, e.g.
    /// 12.5 becomes "12.50". The short description is stripped of tags, and the full description
    /// goes into CDATA unchanged.
    /// </summary>
    private async Task<XElement> BuildProductElementAsync(
    ProductFeedItem p,
    Store store,
    Customer customer,
    int languageId,
    decimal eurRate)
    {
        var product = await _productService.GetProductByIdAsync(p.Id);

        // SEO URL
        var seoName = await _urlRecordService
            .GetSeNameAsync(product, languageId, true, true);

        // The product URL is the store Url without a trailing slash plus the SEO slug, e.g. slug
        // "red-mug" gives ".../red-mug".
        var productUrl = $"{store.Url.TrimEnd('/')}/{seoName}";

        // Localized texts
        var (name, shortDescription, fullDescription) =
            await GetLocalizedProductDataAsync(product, languageId);

        // Prices
        var (priceVat, priceEur) =
            await GetProductPriceAsync(product, customer, store, eurRate);

        // Image
        var imageUrl = await GetProductImageAsync(p.Id);

        // Manufacturer
        var manufacturer = await GetManufacturerAsync(p.Id, languageId);

        // Delivery
        var (deliveryDays, deliveryText) =
            await GetDeliveryDataAsync(p.DeliveryDateId, languageId);

        // Categories
        var categories =
            await GetCategoriesAsync(p.Id, languageId);

        // Build XML

        var productElement = new XElement("product",
            new XElement("name", name),
            new XElement("shortDescription", StripHtml(shortDescription ?? "")),
            new XElement("htmlDescription", new XCData(fullDescription ?? "")),
            new XElement("url", productUrl),
            new XElement("priceVat", priceVat.ToString("F2", CultureInfo.InvariantCulture)),
            new XElement("priceEurVat", priceEur.ToString("F2", CultureInfo.InvariantCulture)),
            new XElement("deliveryInDays", deliveryDays),
            new XElement("deliveryText", deliveryText),
            new XElement("itemId", p.Id),
            new XElement("imgUrl", imageUrl),
            new XElement("manufacturer", manufacturer),
            new XElement("sku", p.Sku ?? ""));

        // ean is written only when Gtin has non-whitespace content, while sku is always present
        // and empty when null.
        if (!string.IsNullOrWhiteSpace(p.Gtin))
            productElement.Add(new XElement("ean", p.Gtin));

        // One categoryText is added per category path, so a product with no categories gets none.
        foreach (var cat in categories)
            productElement.Add(new XElement("categoryText", cat));

        return productElement;
    }

    /// <summary>
    /// Name, short description and full description are each fetched separately, and null results
    /// become empty strings so the XML builder never gets null.
    /// </summary>
    private async Task<(string name, string shortDesc, string fullDesc)>
    GetLocalizedProductDataAsync(
    Product p,
    int languageId)
    {
        var name = await _localizationService.GetLocalizedAsync(
            p, x => x.Name, languageId, true, true);

        var shortDesc = await _localizationService.GetLocalizedAsync(
            p, x => x.ShortDescription, languageId, true, true);

        var fullDesc = await _localizationService.GetLocalizedAsync(
            p, x => x.FullDescription, languageId, true, true);

        return (name ?? "", shortDesc ?? "", fullDesc ?? "");
    }

    /// <summary>
    /// Uses the final price for quantity 1 with no additional charge and clamps negatives to 0. It
    /// then converts with the given rate: 100.00 at rate 0.04 gives 4.00, and a rate of 0 or below
    /// yields 0.
    /// </summary>
    private async Task<(decimal priceVat, decimal priceEur)>
    GetProductPriceAsync(
        Product p,
        Customer c,
        Store store,
        decimal eurRate)
    {
        // 1. final price including discounts
        var price = await _priceCalculationService
            .GetFinalPriceAsync(p, c, store, 0, true, 1);

        var priceVat = Math.Max(price.finalPrice, 0);

        var priceEur = eurRate > 0
            ? priceVat * eurRate
            : 0;

        return (priceVat, priceEur);
    }

    /// <summary>
    /// Only the first picture returned for the product is used, and a null Url in the result
    /// becomes an empty string.
    /// </summary>
    private async Task<string> GetProductImageAsync(int productId)
    {
        var pictures =
            await _pictureService.GetPicturesByProductIdAsync(productId);

        var picture =
            pictures.FirstOrDefault();

        var url =
            await _pictureService.GetPictureUrlAsync(picture);

        return url.Url ?? "";
    }

    /// <summary>
    /// Only the first manufacturer mapping counts. An empty string comes back when the product has
    /// no mapping or the mapped manufacturer cannot be loaded; otherwise the manufacturer's
    /// localized name is returned.
    /// </summary>
    private async Task<string> GetManufacturerAsync(
    int productId,
    int languageId)
    {
        var manufacturerLink =
            (await _manufacturerService
                .GetProductManufacturersByProductIdAsync(productId))
                .FirstOrDefault();

        if (manufacturerLink == null)
            return "";

        var manufacturer =
            await _manufacturerService
                .GetManufacturerByIdAsync(manufacturerLink.ManufacturerId);

        if (manufacturer == null)
            return "";

        return await _localizationService.GetLocalizedAsync(
            manufacturer,
            x => x.Name,
            languageId,
            true,
            true);
    }

    /// <summary>
    /// Keeps 1 day and the built-in text when the id is 0 or no record is found. Otherwise the
    /// localized name becomes the text, and days come from its digits. "3" is checked before "5",
    /// so "3-5" gives 3, "5-7" gives 5 and "2" keeps 1.
    /// </summary>
    private async Task<(int days, string text)>
    GetDeliveryDataAsync(int deliveryDateId, int languageId)
    {
        var text = "1-2 dny";
        var days = 1;

        if (deliveryDateId > 0)
        {
            var deliveryDate =
                await _deliveryDateRepository.GetByIdAsync(deliveryDateId);

            if (deliveryDate != null)
            {
                text = await _localizationService.GetLocalizedAsync(
                    deliveryDate,
                    x => x.Name,
                    languageId,
                    true,
                    true);

                if (text.Contains("3"))
                    days = 3;
                else if (text.Contains("5"))
                    days = 5;
            }
        }

        return (days, text);
    }

    /// <summary>
    /// Builds one path per category mapping, in mapping order, and skips mappings whose category
    /// cannot be loaded and paths that come out blank.
    /// </summary>
    private async Task<List<string>> GetCategoriesAsync(
    int productId,
    int languageId)
    {
        var result = new List<string>();

        var productCategories =
            await _categoryService.GetProductCategoriesByProductIdAsync(productId);

        foreach (var pc in productCategories)
        {
            var category =
                await _categoryService.GetCategoryByIdAsync(pc.CategoryId);

            if (category == null)
                continue;

            var path =
                await BuildCategoryPathAsync(category, languageId);

            if (!string.IsNullOrWhiteSpace(path))
                result.Add(path);
        }

        return result;
    }

    /// <summary>
    /// Walks up through ParentCategoryId until the lookup returns null, inserting each name at the
    /// front so the root comes first, e.g. Mugs under Kitchen gives "Kitchen | Mugs".
    /// </summary>
    private async Task<string> BuildCategoryPathAsync(
    Category category,
    int languageId)
    {
        var parts = new List<string>();

        while (category != null)
        {
            var name = await _localizationService.GetLocalizedAsync(
                category,
                x => x.Name,
                languageId,
                true,
                true);

            parts.Insert(0, name);

            category =
                await _categoryService
                    .GetCategoryByIdAsync(category.ParentCategoryId);
        }

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// Returns 0 when no currency has the exact code "EUR" or no working currency is found, and
    /// that 0 makes every priceEurVat 0.
    /// </summary>
    private async Task<decimal> GetEuroRateAsync()
    {
        var primary = await _workContext.GetWorkingCurrencyAsync();

        var eur =
            (await _currencyService.GetAllCurrenciesAsync()).FirstOrDefault(c => c.CurrencyCode == "EUR");

        if (eur == null || primary == null)
            return 0;

        // Rates are relative to the primary currency, so dividing the EUR rate by the working rate
        // gives EUR per working-currency unit, e.g. 0.5 / 1 = 0.5.
        return eur.Rate / primary.Rate;
    }

    /// <summary>
    /// Null or whitespace-only input returns an empty string. Tags are removed rather than replaced
    /// by spaces, so "a&lt;br&gt;b" becomes "ab".
    /// </summary>
    private string StripHtml(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return string.Empty;

        // The lazy pattern removes each tag separately; entities such as &amp; stay as they are.
        return System.Text.RegularExpressions.Regex
            .Replace(input, "<.*?>", string.Empty)
            .Trim();
    }
}
