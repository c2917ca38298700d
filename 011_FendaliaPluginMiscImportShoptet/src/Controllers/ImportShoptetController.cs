/*
 * Provides the admin pages for this plugin and imports products from an uploaded Shoptet XML file.
 * The upload is read into a string and run through an XSLT stylesheet from the content root,
 * producing XML whose Product elements are applied to the catalog one at a time. Each element is
 * matched by SKU: a match is updated and anything else is inserted as a new simple product.
 * Outcomes and errors reach the admin as notifications. Apart from an access-denied response, an
 * import always ends by redirecting to the Configure page.
 */
using Microsoft.AspNetCore.Http;       // IFormFile
using Microsoft.AspNetCore.Hosting;    // IWebHostEnvironment
using Microsoft.AspNetCore.Mvc;
using System.Globalization;
using System.Xml.Xsl;                  // XSLT
using System.Xml.Linq;                 // XDocument
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.ImportShoptet.Controllers;
/// <summary>
/// Only admins reach these actions, in the admin area, and POSTs must carry a valid antiforgery
/// token.
/// </summary>
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class ImportShoptetController : BasePluginController
{
    #region Fields

    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IPermissionService _permissionService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ILogger _logger;

    private readonly IWebHostEnvironment _hostingEnvironment;

    private readonly IProductService _productService;

    #endregion

    #region Ctor

    public ImportShoptetController(ILocalizationService localizationService,
                                    INotificationService notificationService,
                                    IPermissionService permissionService,
                                    ISettingService settingService,
                                    IStoreContext storeContext,
                                    ILogger logger, IWebHostEnvironment hostingEnvironment,
                                    IProductService productService)
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _permissionService = permissionService;
        _settingService = settingService;
        _storeContext = storeContext;
        _logger = logger;
        _hostingEnvironment = hostingEnvironment;
        _productService = productService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Renders the configuration page with a model that carries only the active store scope.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
        //load settings for active store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<ImportShoptetSettings>(storeScope);

        var model = new Models.ConfigurationModel()
        {
            ActiveStoreScopeConfiguration = storeScope,
        };




        var path = ImportShoptetDefaults.PluginPath;

        // With the plugin path shown, this resolves to
        // ~/Plugins/Fendalia.Plugin.Misc.ImportShoptet/Views/Configure.cshtml.
        return View($"~{path}Views/Configure.cshtml", model);
    }

    /// <summary>
    /// Clears the settings cache, shows the saved notice and re-renders the page through the GET
    /// action.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Configure(Models.ConfigurationModel model)
    {
        // An invalid model re-renders the page without any notification.
        if (!ModelState.IsValid)
            return await Configure();



        //load settings for active store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<ImportShoptetSettings>(storeScope);

        //clear settings cache
        await _settingService.ClearCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return await Configure();
    }

    [HttpPost]
    public async Task<IActionResult> ImportProducts(IFormFile importFile)
    {
        // The permission is checked before the upload is touched.
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
            return AccessDeniedView();

        // A missing or zero-length upload stops here, before any transform is attempted.
        if (importFile == null || importFile.Length == 0)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.NoFile"));
            return RedirectToAction("Configure");
        }

        // Products are saved one by one inside this block, so products written before a later
        // exception stay written; the catch below only reports the failure.
        try
        {
            string shoptetXml;
            // The whole upload is held in memory as a single string.
            using (var reader = new StreamReader(importFile.OpenReadStream()))
            {
                shoptetXml = await reader.ReadToEndAsync();
            }

            // The stylesheet is resolved from the content root, so it must be deployed under
            // Plugins/Fendalia.Plugin.Misc.ImportShoptet/Content.
            var xsltPath = System.IO.Path.Combine(
    _hostingEnvironment.ContentRootPath,
    "Plugins",
    "Fendalia.Plugin.Misc.ImportShoptet",
    "Content",
    "import.xslt"
);

            // A missing stylesheet becomes an exception, which the catch below reports to the
            // admin together with this path.
            if (!System.IO.File.Exists(xsltPath))
            {
                throw new FileNotFoundException("import.xslt not found in: " + xsltPath);
            }
            await _logger.InformationAsync($"Using XSLT path: {xsltPath}");

            // The stylesheet is loaded and compiled again on every import request.
            var xslt = new XslCompiledTransform();
            xslt.Load(xsltPath);

            XDocument nopXml;
            // The transform's output must be well-formed XML with a single root, otherwise
            // XDocument.Parse throws and the import fails before any product is saved.
            using (var stringReader = new StringReader(shoptetXml))
            using (var xmlReader = System.Xml.XmlReader.Create(stringReader))
            using (var stringWriter = new StringWriter())
            using (var xmlWriter = System.Xml.XmlWriter.Create(stringWriter, xslt.OutputSettings))
            {
                xslt.Transform(xmlReader, xmlWriter);
                nopXml = XDocument.Parse(stringWriter.ToString());
            }

            int inserted = 0;
            int updated = 0;

            // Product elements are matched at any depth but only without a namespace, so
            // namespaced Product elements are not picked up.
            foreach (var el in nopXml.Descendants("Product"))
            {
                // A missing Name or Sku element yields an empty string rather than null.
                var name = (string)el.Element("Name") ?? "";
                var sku = (string)el.Element("Sku") ?? "";
                // Price uses the invariant culture; a missing or unparsable price becomes
                // 0.
                var price = decimal.TryParse((string)el.Element("Price"), NumberStyles.Number, CultureInfo.InvariantCulture, out var p) ? p : 0m;
                // Only the exact text "true" publishes; "True" or "1" give false.
                var published = (string)el.Element("Published") == "true";

                // Elements with an empty SKU are skipped and counted neither as inserted nor
                // updated.
                if (!string.IsNullOrEmpty(sku))
                {
                    // A SKU repeated in one file is inserted the first time and updated the second
                    // time, giving Inserted: 1, Updated: 1.
                    var product = await _productService.GetProductBySkuAsync(sku);
                    if (product != null)
                    {
                        // Only the name, price, published flag and update time are overwritten;
                        // all other product fields keep their stored values.
                        product.Name = name;
                        product.Price = price;
                        product.Published = published;
                        product.UpdatedOnUtc = DateTime.UtcNow;
                        await _productService.UpdateProductAsync(product);
                        updated++;
                    }
                    else
                    {
                        // New products are simple, individually visible products with both
                        // timestamps set to the current UTC time.
                        product = new Product
                        {
                            Name = name,
                            Sku = sku,
                            Price = price,
                            Published = published,
                            ProductTypeId = (int)ProductType.SimpleProduct,
                            VisibleIndividually = true,
                            CreatedOnUtc = DateTime.UtcNow,
                            UpdatedOnUtc = DateTime.UtcNow
                        };
                        await _productService.InsertProductAsync(product);
                        inserted++;
                    }
                }
            }

            // For example, three new SKUs and two existing ones give the localized success text
            // followed by "(Inserted: 3, Updated: 2)".
            _notificationService.SuccessNotification($"{await _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.Success")} (Inserted: {inserted}, Updated: {updated})");
        }


        catch (Exception ex)
        {
            // The full exception goes to the log, while the admin sees only its message.
            await _logger.ErrorAsync("Import Shoptet failed", ex);
            _notificationService.ErrorNotification("Import failed: " + ex.Message);
        }

        return RedirectToAction("Configure");
    }

    #endregion
}
