/*
 * Serves a product feed as XML to anonymous callers. It runs only when the current store's
 * settings enable it. Every individually visible product in that store becomes a SHOPITEM element
 * under a namespaced SHOP root, and the result is returned as UTF-8 text/xml. For each product,
 * Feed gets the price, link and first image from nopCommerce services. It then calls
 * GetCategoryTextAsync for the category text and StripHtml for the description.
 * GetCategoryTextAsync reads the generic attributes that the product and category update consumers
 * save, and falls back to the injected settings' default category name.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Web.Framework.Controllers;
using Nop.Services.Media;
using Nop.Services.Common;
using Nop.Services.Seo;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Controllers;

[AllowAnonymous]
public class FeedGeneratorController : BasePluginController
{
    private readonly IProductService _productService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly IPictureService _pictureService;
    private readonly IManufacturerService _manufacturerService;
    private readonly ICategoryService _categoryService;
    private readonly IUrlRecordService _urlRecordService;
    /// <summary>
    /// Only GetCategoryTextAsync reads this instance, for the default category name. Feed loads its
    /// own per-store copy to check EnableFeed.
    /// </summary>
    private readonly ZboziCzXMLFeedSettings _zboziCzSettings;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly ISettingService _settingService;

    public FeedGeneratorController(
        IProductService productService,
        IStoreContext storeContext,
        IWorkContext workContext,
        IPriceCalculationService priceCalculationService,
        IPictureService pictureService,
        IManufacturerService manufacturerService,
        ICategoryService categoryService,
        IUrlRecordService urlRecordService,
        ZboziCzXMLFeedSettings zboziCzSettings,
        IGenericAttributeService genericAttributeService,
        ISettingService settingService)
    {
        _productService = productService;
        _storeContext = storeContext;
        _workContext = workContext;
        _priceCalculationService = priceCalculationService;
        _pictureService = pictureService;
        _manufacturerService = manufacturerService;
        _categoryService = categoryService;
        _urlRecordService = urlRecordService;
        _zboziCzSettings = zboziCzSettings;
        _genericAttributeService = genericAttributeService;
        _settingService = settingService;
    }

    [HttpGet]
    [AllowAnonymous]
    public async Task<IActionResult> Feed()
    {
        // Loads the settings for the store that serves the request.
        var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
        var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(storeId);
        // When the feed is off, the caller gets 404 rather than an empty SHOP document.
        if (!settings.EnableFeed)
        {
            return NotFound();
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        var customer = await _workContext.GetCurrentCustomerAsync();
        // pageSize int.MaxValue pulls all matching products into one page, so the whole feed is
        // built in memory in one pass. visibleIndividuallyOnly leaves out products that are not
        // shown on their own.
        var products = await _productService.SearchProductsAsync(
            pageSize: int.MaxValue,
            storeId: store.Id,
            visibleIndividuallyOnly: true);

        // Every element is created in this namespace, so the root and all children carry it as
        // their default namespace.
        XNamespace ns = "http://www.zbozi.cz/ns/offer/1.0";
        var xml = new XDocument(
            new XDeclaration("1.0", "utf-8", null),
            new XElement(ns + "SHOP"));

        foreach (var product in products)
        {
            // Only the final price is kept from the returned tuple. It is computed for whichever
            // customer the work context resolves for this request.
            var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, customer, store);
            // Prices below 1 are raised to 1: 0.40 becomes 1 and is written as 1.00. Zero-priced
            // products are still listed.
            if (finalPrice < 1m) finalPrice = 1m;

            var seName = await _urlRecordService.GetSeNameAsync(product);
            // Trimming avoids a double slash: a store URL ending in '/' plus the seName
            // "blue-shirt" gives exactly one '/' between them.
            var productUrl = store.Url.TrimEnd('/') + "/" + seName;


            var pictures = await _pictureService.GetPicturesByProductIdAsync(product.Id);
            // Only the first picture is used. A product without pictures gets an empty URL, not
            // the default picture.
            var (mainPictureUrl, _) = await _pictureService.GetPictureUrlAsync(pictures.FirstOrDefault(), showDefaultPicture: false);
            mainPictureUrl ??= "";

            string categoryText = await GetCategoryTextAsync(product);

            // The ?? chain falls back only on null. An empty but non-null short description wins
            // over the full description and produces an empty DESCRIPTION.
            var description = StripHtml(product.ShortDescription ?? product.FullDescription ?? "");

            // PRICE_VAT uses F2 with the invariant culture, so 1234.5 is always written as 1234.50
            // with a dot, whatever the server culture.
            var shopItem = new XElement(ns + "SHOPITEM",
                new XElement(ns + "PRODUCTNAME", product.Name),
                new XElement(ns + "DESCRIPTION", description),
                new XElement(ns + "URL", productUrl),
                new XElement(ns + "PRICE_VAT", finalPrice.ToString("F2", CultureInfo.InvariantCulture)),
                new XElement(ns + "DELIVERY_DATE", "0"),
                new XElement(ns + "IMGURL", mainPictureUrl),
                new XElement(ns + "CATEGORYTEXT", categoryText)
            );
            xml.Root.Add(shopItem);
        }

        return Content(xml.ToString(), "text/xml", Encoding.UTF8);
    }

    /// <summary>
    /// Picks the category text in three steps. First comes the product's own attribute, then the
    /// deepest titled entry in any of its category breadcrumbs, then the settings' default name or
    /// an empty string.
    /// </summary>
    private async Task<string> GetCategoryTextAsync(Nop.Core.Domain.Catalog.Product product)
    {
        // Prefer explicit mapping on product/category
        var mapped = await _genericAttributeService.GetAttributeAsync<string>(product, ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName);
        if (!string.IsNullOrWhiteSpace(mapped))
        {
            return mapped;
        }

        // Fallback to the deepest mapped category in the product's category breadcrumbs
        var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(product.Id, false);
        if (!productCategories.Any())
        {
            return _zboziCzSettings.DefaultCategoryName ?? "";
        }

        string selectedCategory = null;
        var maxDepth = -1;

        foreach (var pc in productCategories)
        {
            var cat = await _categoryService.GetCategoryByIdAsync(pc.CategoryId);
            // A missing category is skipped, so it does not stop the whole feed.
            if (cat == null)
            {
                continue;
            }
            var breadcrumb = await _categoryService.GetCategoryBreadCrumbAsync(cat);
            for (int i = 0; i < breadcrumb.Count; i++)
            {
                var catCrumb = breadcrumb[i];
                var title = await _genericAttributeService.GetAttributeAsync<string>(catCrumb, ZboziCzXMLFeedDefaults.ZboziCzCategoryCategoryAttributeName);
                // Depth is the index within one breadcrumb, and the strict > keeps the first title
                // found at a given depth. Take breadcrumbs [A, B] and [C, D] with titles only on B
                // and D: B wins, because D's index 1 does not exceed 1.
                if (!string.IsNullOrWhiteSpace(title) && i > maxDepth)
                {
                    maxDepth = i;
                    selectedCategory = title;
                }
            }
        }

        // Reached when the product has categories but no breadcrumb entry carries a non-blank
        // title.
        return selectedCategory ?? _zboziCzSettings.DefaultCategoryName ?? "";
    }

    private static string StripHtml(string input)
    {
        // Null or blank input returns an empty string, so the regex never receives null.
        if (string.IsNullOrWhiteSpace(input)) return string.Empty;
        // The non-greedy pattern removes each tag separately, but HTML entities such as &amp; are
        // left as they are.
        return Regex.Replace(input, "<.*?>", string.Empty);
    }
}
