/*
 * Serves a public XML product feed with one SHOPITEM per product under a SHOP root. Feed first
 * checks the current store's enable flag. It then loads every individually visible product of that
 * store and, for each one, gathers the final price, page URL, up to two picture URLs, the first
 * manufacturer, the category text and a tag-stripped description before appending the item.
 * GetCategoryTextAsync takes the category text from the product's own attribute first, then from
 * the deepest breadcrumb level carrying a category attribute, then from the default setting.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Nop.Services.Catalog;
using Nop.Web.Framework.Controllers;
using System.Text;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Nop.Core;
using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Security;
using Nop.Services.Media;
using Nop.Services.Seo;
using System;
using System.Globalization;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Microsoft.Extensions.Primitives;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Controllers
{
    /// <summary>
    /// Every action in this controller can be reached without signing in.
    /// </summary>
    [AllowAnonymous]
    public class HeurekaFeedGeneratorController : Nop.Web.Framework.Controllers.BasePluginController
    {
        private readonly IProductService _productService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly Nop.Services.Catalog.IPriceCalculationService _priceCalculationService;
        private readonly Nop.Services.Media.IPictureService _pictureService;
        private readonly Nop.Services.Catalog.IManufacturerService _manufacturerService;
        private readonly Nop.Services.Catalog.ICategoryService _categoryService;
        private readonly Nop.Services.Seo.IUrlRecordService _urlRecordService;
        /// <summary>
        /// Injected settings are read only by GetCategoryTextAsync for the default category, while
        /// Feed loads its own copy for the current store.
        /// </summary>
        private readonly HeurekaXMLFeedSettings _heurekaSettings;
        private readonly Nop.Services.Common.IGenericAttributeService _genericAttributeService;
        private readonly Nop.Services.Configuration.ISettingService _settingService;

        public HeurekaFeedGeneratorController(
            IProductService productService,
            IStoreContext storeContext,
            IWorkContext workContext,
            Nop.Services.Catalog.IPriceCalculationService priceCalculationService,
            Nop.Services.Media.IPictureService pictureService,
            Nop.Services.Catalog.IManufacturerService manufacturerService,
            Nop.Services.Catalog.ICategoryService categoryService,
            Nop.Services.Seo.IUrlRecordService urlRecordService,
            HeurekaXMLFeedSettings heurekaSettings,
            Nop.Services.Common.IGenericAttributeService genericAttributeService,
            Nop.Services.Configuration.ISettingService settingService)
        {
            _productService = productService;
            _storeContext = storeContext;
            _workContext = workContext;
            _priceCalculationService = priceCalculationService;
            _pictureService = pictureService;
            _manufacturerService = manufacturerService;
            _categoryService = categoryService;
            _urlRecordService = urlRecordService;
            _heurekaSettings = heurekaSettings;
            _genericAttributeService = genericAttributeService;
            _settingService = settingService;
        }

        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> Feed()
        {
            // Loads the settings for the store that serves the request.
            var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
            // Loading per store lets EnableFeed and MaxCpc differ between stores.
            var settings = await _settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(storeId);
            if (!settings.EnableFeed)
            {
                // A disabled feed answers 404, so the endpoint looks absent instead of returning
                // an empty SHOP.
                return NotFound();
            }

            var store = await _storeContext.GetCurrentStoreAsync();
            var customer = await _workContext.GetCurrentCustomerAsync();
            // A page size of int.MaxValue puts every matching product into one page, so the whole
            // catalogue is held in memory while the document is built.
            var products = await _productService.SearchProductsAsync(pageSize: int.MaxValue, storeId: store.Id, visibleIndividuallyOnly: true);

            XNamespace xmlns = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
            XNamespace xsd = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
            // The xsi and xsd prefixes are declared on the root only; no element below uses them.
            var root = new XElement("SHOP",
                new XAttribute(XNamespace.Xmlns + "xsi", xmlns),
                new XAttribute(XNamespace.Xmlns + "xsd", xsd)
            );

            foreach (var product in products)
            {
                // Final price with discounts
                var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, customer, store);
                // Prices below 1 are raised to 1, e.g. a final price of 0.40 is exported as 1.00.
                if (finalPrice < 1) finalPrice = 1;

                // Product page URL
                var productSeName = await _urlRecordService.GetSeNameAsync(product, languageId: 0, returnDefaultValue: true);
                // TrimEnd keeps a single slash: a store URL ending in '/' plus slug 'red-shirt'
                // gives one '/' before 'red-shirt'.
                var productUrl = store.Url.TrimEnd('/') + "/" + productSeName;

                // Images
                var pictures = await _pictureService.GetPicturesByProductIdAsync(product.Id);
                // With no pictures, FirstOrDefault is null; a null URL becomes an empty string, so
                // IMGURL is still written but empty.
                var mainPictureUrl = (await _pictureService.GetPictureUrlAsync(pictures.FirstOrDefault(), showDefaultPicture: false)).Item1 ?? "";
                // The second picture, if any, becomes the alternative image, which is written
                // later only when non-blank.
                var altPictureUrl = (await _pictureService.GetPictureUrlAsync(pictures.Skip(1).FirstOrDefault(), showDefaultPicture: false)).Item1 ?? "";

                // Manufacturer
                string manufacturerName = "";
                var productManufacturers = await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id);
                if (productManufacturers.Any())
                {
                    // Only the first manufacturer mapping is used, even when several exist.
                    var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(productManufacturers.First().ManufacturerId);
                    if (manufacturer != null) manufacturerName = manufacturer.Name;
                }

                // Heureka category (using hierarchical fallback logic)
                var categoryText = await GetCategoryTextAsync(product);;

                // Description filter (strip HTML)
                var strippedDescription = StripHtml(product.FullDescription ?? "");

                // The child order is fixed here; the optional elements, CPC and EAN follow
                // CATEGORYTEXT. DELIVERY_DATE is always empty. PRICE_VAT uses two decimals with a
                // dot separator whatever the server culture, e.g. 1234.5 becomes 1234.50.
                var shopitem = new XElement("SHOPITEM",
                    new XElement("PRODUCTNAME", product.Name),
                    new XElement("DESCRIPTION", strippedDescription),
                    new XElement("URL", productUrl),
                    new XElement("PRICE_VAT", finalPrice.ToString("F2", CultureInfo.InvariantCulture)),
                    new XElement("DELIVERY_DATE"),
                    new XElement("ITEM_ID", product.Id),
                    new XElement("IMGURL", mainPictureUrl),
                    new XElement("CATEGORYTEXT", categoryText)
                );
                // IMGURL_ALTERNATIVE and MANUFACTURER are left out entirely when blank, unlike
                // IMGURL and EAN, which are written empty.
                if (!string.IsNullOrWhiteSpace(altPictureUrl))
                    shopitem.Add(new XElement("IMGURL_ALTERNATIVE", altPictureUrl));
                if (!string.IsNullOrWhiteSpace(manufacturerName))
                    shopitem.Add(new XElement("MANUFACTURER", manufacturerName));
                // Odeslání max CPC v XML feedu
                shopitem.Add(new XElement("HEUREKA_CPC", settings.MaxCpc.ToString("F2", CultureInfo.InvariantCulture)));
                // A missing GTIN still produces an empty EAN element.
                shopitem.Add(new XElement("EAN", product.Gtin ?? ""));
                root.Add(shopitem);
            }

            var doc = new XDocument(
                new XDeclaration("1.0", "utf-8", null),
                root
            );

            // The document is sent as text/xml with UTF-8 encoding.
            return Content(doc.ToString(), "text/xml", Encoding.UTF8);
        }

        private async Task<string> GetCategoryTextAsync(Nop.Core.Domain.Catalog.Product product)
        {
            // 1. Pokud je atribut u produktu, použij ho
            var productCategory = await _genericAttributeService.GetAttributeAsync<string>(product, HeurekaXMLFeedDefaults.HeurekaProductCategoryAttributeName);
            // A non-blank product attribute overrides every category-level value.
            if (!string.IsNullOrWhiteSpace(productCategory))
                return productCategory;

            // 2. Najdi nejhlubší kategorii s atributem
            var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(product.Id);
            // Products without category mappings get the default name, or an empty string when
            // none is set.
            if (!productCategories.Any())
                return _heurekaSettings.DefaultCategoryName ?? "";

            string selectedCategory = null;
            // Starting at -1 lets a match at breadcrumb index 0 be selected.
            int maxDepth = -1;
            foreach (var productCategory2 in productCategories)
            {
                var category = await _categoryService.GetCategoryByIdAsync(productCategory2.CategoryId);
                if (category == null) continue;
                // Projdi všechny nadřazené kategorie (breadcrumb)
                var breadcrumb = await _categoryService.GetCategoryBreadCrumbAsync(category);
                // The breadcrumb index serves as depth, and every level of every mapped category
                // is checked.
                for (int i = 0; i < breadcrumb.Count; i++)
                {
                    var breadcrumbCategory = breadcrumb[i];
                    var categoryText = await _genericAttributeService.GetAttributeAsync<string>(breadcrumbCategory, HeurekaXMLFeedDefaults.HeurekaCategoryCategoryAttributeName);
                    // Strict greater-than keeps the first value found on a tie: if one category
                    // has an attribute at index 1 and another at index 3, the index-3 value wins;
                    // two at index 2 keep whichever category came first.
                    if (!string.IsNullOrWhiteSpace(categoryText) && i > maxDepth)
                    {
                        maxDepth = i;
                        selectedCategory = categoryText;
                    }
                }
            }
            // A blank or missing selection falls back to the default name from the injected
            // settings.
            return string.IsNullOrWhiteSpace(selectedCategory) ? (_heurekaSettings.DefaultCategoryName ?? "") : selectedCategory;
        }

        private string StripHtml(string input)
        {
            // Null, empty or whitespace input returns an empty string.
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;
            // Remove HTML
            var text = Regex.Replace(input, "<.*?>", string.Empty);
            // The lazy pattern removes each tag separately, but '.' does not match newlines, so a
            // tag that spans lines is kept; entities such as &amp; are left as written.
            return text.Trim();
        }
    }
}
