/*
 * Backs the admin configuration page of the Heureka feed plugin, which loads and saves one
 * settings object per store scope. The GET Configure action reads the settings for the active
 * scope and copies them into a view model. It adds choice lists and per-store override flags, and
 * puts delivery-date and shipping-method search models into ViewBag. The POST Configure action
 * copies the posted model back into the settings, saves each property per store, clears the
 * settings cache once, then renders the page again through the GET action. The two edit actions
 * load a single delivery date or shipping method by id and send the user back to Configure when it
 * does not exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Shipping;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Date;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Shipping;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Models;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services;
using Nop.Services.Localization;
using Nop.Services.Catalog;
using Nop.Services.Security;
using Nop.Services.Directory;
using Nop.Services.Media;
using Nop.Services.Seo;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Controllers;

/// <summary>
/// These admin-area attributes apply to every action. Only authorized admin users reach the class,
/// and non-GET requests must carry a valid antiforgery token, which covers the POST Configure form.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class HeurekaXMLFeedController : BasePluginController
{
    /// <summary>
    /// Services injected by the constructor and held for the controller's lifetime. Only some of
    /// them are used by the actions below.
    /// </summary>
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IPermissionService _permissionService;
    private readonly ISpecificationAttributeService _specificationAttributeService;
    private readonly ILanguageService _languageService;
    private readonly ICurrencyService _currencyService;
    private readonly IHeurekaCategoryService _heurekaCategoryService;
    private readonly IShippingModelFactory _shippingModelFactory;
    private readonly IDateRangeService _dateRangeService;
    private readonly IShippingService _shippingService;
    private readonly IProductService _productService;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly IPictureService _pictureService;
    private readonly ICategoryService _categoryService;
    private readonly IManufacturerService _manufacturerService;
    private readonly IProductAttributeService _productAttributeService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IWorkContext _workContext;

    /// <summary>
    /// Receives every service from dependency injection and stores each one unchanged in the
    /// matching readonly field.
    /// </summary>
    public HeurekaXMLFeedController(
        ISettingService settingService,
        IStoreContext storeContext,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IPermissionService permissionService,
        ISpecificationAttributeService specificationAttributeService,
        ILanguageService languageService,
        ICurrencyService currencyService,
        IHeurekaCategoryService heurekaCategoryService,
        IShippingModelFactory shippingModelFactory,
        IDateRangeService dateRangeService,
        IShippingService shippingService,
        IProductService productService,
        IPriceCalculationService priceCalculationService,
        IPictureService pictureService,
        ICategoryService categoryService,
        IManufacturerService manufacturerService,
        IProductAttributeService productAttributeService,
        IUrlRecordService urlRecordService,
        IWorkContext workContext)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _permissionService = permissionService;
        _specificationAttributeService = specificationAttributeService;
        _languageService = languageService;
        _currencyService = currencyService;
        _heurekaCategoryService = heurekaCategoryService;
        _shippingModelFactory = shippingModelFactory;
        _dateRangeService = dateRangeService;
        _shippingService = shippingService;
        _productService = productService;
        _priceCalculationService = priceCalculationService;
        _pictureService = pictureService;
        _categoryService = categoryService;
        _manufacturerService = manufacturerService;
        _productAttributeService = productAttributeService;
        _urlRecordService = urlRecordService;
        _workContext = workContext;
    }

    /// <summary>
    /// Builds the configuration view model from stored settings. It is also reused by the POST
    /// action to render its result, so any change here affects both the first load and the page
    /// shown after saving.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
        // Following the nopCommerce convention, 0 means the shared "all stores" scope, and a
        // positive value is the store currently chosen in the admin scope selector.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Loads values for that scope. Keys with no store-specific entry fall back to the shared
        // value, so the model shows what the store actually uses.
        var settings = await _settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(storeScope);

        // DefaultProductNameSource is stored as one semicolon-separated string and split here into
        // a list for the multi-select. For example, "product_name;spec_attr_5" becomes
        // ["product_name", "spec_attr_5"]. A null setting gives an empty list. An empty string
        // gives a one-item list holding an empty string.
        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            EnableFeed = settings.EnableFeed,
            TargetService = settings.TargetService,
            ProductCurrency = settings.ProductCurrency,
            IncludeDiscounts = settings.IncludeDiscounts,
            TextLanguageCode = settings.TextLanguageCode,
            UseAttributeCombinations = settings.UseAttributeCombinations,
            UseSpecificationAttributes = settings.UseSpecificationAttributes,
            ImageSize = settings.ImageSize,
            GenerateIntervalMinutes = settings.GenerateIntervalMinutes,
            MaxCpc = settings.MaxCpc,
            DefaultProductNameSource = settings.DefaultProductNameSource?.Split(';').ToList() ?? new List<string>(),
            DefaultCategoryName = settings.DefaultCategoryName,
            FeedUrl = "/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/heureka-feed.xml",
            AvailableTargetServices = new List<SelectListItem>
            {
                new SelectListItem { Text = "Heureka CZ", Value = "HeurekaCZ" },
                new SelectListItem { Text = "Heureka SK", Value = "HeurekaSK" }
            },
            AvailableProductNameSources = await GetProductNameSourcesAsync(),
            AvailableHeurekaCategories = await _heurekaCategoryService.GetAllCategoriesAsync(),
            
            ConsentPopupText = settings.ConsentPopupText,
            ConsentCheckboxLabel = settings.ConsentCheckboxLabel,
            ConsentCheckboxMeaning = settings.ConsentCheckboxMeaning,
            EnableHeurekaVerifiedCustomers = settings.EnableHeurekaVerifiedCustomers,
            HeurekaSecretKey = settings.HeurekaSecretKey,
            EnableHeurekaWidget = settings.EnableHeurekaWidget,
            HeurekaWidgetKey = settings.HeurekaWidgetKey,
            HeurekaWidgetScript = settings.HeurekaWidgetScript,
            HeurekaWidgetTopOffset = settings.HeurekaWidgetTopOffset,
            HeurekaWidgetPosition = settings.HeurekaWidgetPosition,
            EnableHeurekaConversionTracking = settings.EnableHeurekaConversionTracking,
            HeurekaPublicKey = settings.HeurekaPublicKey,
            HeurekaConversionScriptProductDetail = settings.HeurekaConversionScriptProductDetail,
            HeurekaConversionScriptOrderCompleted = settings.HeurekaConversionScriptOrderCompleted,
            AvailableConsentCheckboxMeanings = new List<SelectListItem>
            {
                new SelectListItem { Text = "Souhlas", Value = "Souhlas" },
                new SelectListItem { Text = "Odmítnutí", Value = "Odmítnutí" }
            },
            AvailableWidgetPositions = new List<SelectListItem>
            {
                new SelectListItem { Text = "Vlevo", Value = "left" },
                new SelectListItem { Text = "Vpravo", Value = "right" }
            }
        };

        // Only currencies that are visible in this scope are offered, and the stored value is the
        // currency code. When the query returns nothing, a single CZK entry is added so the
        // dropdown is never empty.
        var availableCurrencies = await _currencyService.GetAllCurrenciesAsync(showHidden: false, storeId: storeScope);
        model.AvailableCurrencies = availableCurrencies.Select(c => new SelectListItem { Text = c.Name, Value = c.CurrencyCode }).ToList();
        if (!model.AvailableCurrencies.Any()) model.AvailableCurrencies.Add(new SelectListItem { Text = "CZK", Value = "CZK" });

        // Languages are keyed by UniqueSeoCode, which is what TextLanguageCode holds. A single
        // "cs" entry is the fallback when no language is returned.
        var availableLanguages = await _languageService.GetAllLanguagesAsync(showHidden: false, storeId: storeScope);
        model.AvailableLanguages = availableLanguages.Select(l => new SelectListItem { Text = l.Name, Value = l.UniqueSeoCode }).ToList();
        if (!model.AvailableLanguages.Any()) model.AvailableLanguages.Add(new SelectListItem { Text = "Čeština", Value = "cs" });

        // Override checkboxes only make sense for a specific store. For scope 0 they are left at
        // their defaults, and the view is expected to hide them.
        if (storeScope > 0)
        {
            // SettingExistsAsync is true when a store-specific value is saved for this key. A
            // checked box therefore means the store overrides the shared value.
            model.EnableFeed_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableFeed, storeScope);
            model.TargetService_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TargetService, storeScope);
            model.ProductCurrency_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ProductCurrency, storeScope);
            model.IncludeDiscounts_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.IncludeDiscounts, storeScope);
            model.TextLanguageCode_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TextLanguageCode, storeScope);
            model.UseAttributeCombinations_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UseAttributeCombinations, storeScope);
            model.UseSpecificationAttributes_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UseSpecificationAttributes, storeScope);
            model.ImageSize_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ImageSize, storeScope);
            model.GenerateIntervalMinutes_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.GenerateIntervalMinutes, storeScope);
            model.MaxCpc_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MaxCpc, storeScope);
            model.DefaultProductNameSource_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DefaultProductNameSource, storeScope);
            model.DefaultCategoryName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DefaultCategoryName, storeScope);
            
            model.ConsentPopupText_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ConsentPopupText, storeScope);
            model.ConsentCheckboxLabel_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ConsentCheckboxLabel, storeScope);
            model.ConsentCheckboxMeaning_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ConsentCheckboxMeaning, storeScope);
            model.EnableHeurekaVerifiedCustomers_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableHeurekaVerifiedCustomers, storeScope);
            model.HeurekaSecretKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HeurekaSecretKey, storeScope);
            model.EnableHeurekaWidget_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableHeurekaWidget, storeScope);
            model.HeurekaWidgetKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HeurekaWidgetKey, storeScope);
            model.HeurekaWidgetScript_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HeurekaWidgetScript, storeScope);
            model.HeurekaWidgetTopOffset_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HeurekaWidgetTopOffset, storeScope);
            model.HeurekaWidgetPosition_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HeurekaWidgetPosition, storeScope);
            model.EnableHeurekaConversionTracking_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableHeurekaConversionTracking, storeScope);
            model.HeurekaPublicKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HeurekaPublicKey, storeScope);
            model.HeurekaConversionScriptProductDetail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HeurekaConversionScriptProductDetail, storeScope);
            model.HeurekaConversionScriptOrderCompleted_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HeurekaConversionScriptOrderCompleted, storeScope);
        }

            // Delivery Dates
    var datesSearchModel = await _shippingModelFactory.PrepareDatesRangesSearchModelAsync(new DatesRangesSearchModel());
    // The delivery-date and shipping-method grids are not part of ConfigurationModel, so their
    // prepared search models reach the view through ViewBag.
    ViewBag.DatesRangesModel = datesSearchModel;

    // Shipping Methods
    var methodSearchModel = await _shippingModelFactory.PrepareShippingMethodSearchModelAsync(new ShippingMethodSearchModel());
    ViewBag.ShippingModels = methodSearchModel;

    // Plugin views are not in the default view locations, so the full path is given.
    return View("~/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // Without the manage-plugins permission, nothing is read or written.
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
            return AccessDeniedView();

        // An invalid post renders the page through the GET action. That action rebuilds the model
        // from stored settings, so the form shows saved values rather than the posted ones. The
        // ModelState errors still belong to the same request.
        if (!ModelState.IsValid)
        {
            return await Configure();
        }

        // The settings are reloaded for the same scope and then overwritten property by property,
        // so any setting property not listed below keeps its stored value.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(storeScope);

        settings.EnableFeed = model.EnableFeed;
        settings.TargetService = model.TargetService;
        settings.ProductCurrency = model.ProductCurrency;
        settings.IncludeDiscounts = model.IncludeDiscounts;
        settings.TextLanguageCode = model.TextLanguageCode;
        settings.UseAttributeCombinations = model.UseAttributeCombinations;
        settings.UseSpecificationAttributes = model.UseSpecificationAttributes;
        settings.ImageSize = model.ImageSize;
        settings.GenerateIntervalMinutes = model.GenerateIntervalMinutes;
        settings.MaxCpc = model.MaxCpc;
        // This is the reverse of the split in GET Configure. ["product_name", "spec_attr_5"]
        // becomes "product_name;spec_attr_5", and a null selection is stored as an empty string.
        settings.DefaultProductNameSource = model.DefaultProductNameSource != null ? string.Join(";", model.DefaultProductNameSource) : string.Empty;
        
        settings.DefaultCategoryName = model.DefaultCategoryName;
        
        settings.ConsentPopupText = model.ConsentPopupText;
        settings.ConsentCheckboxLabel = model.ConsentCheckboxLabel;
        settings.ConsentCheckboxMeaning = model.ConsentCheckboxMeaning;
        settings.EnableHeurekaVerifiedCustomers = model.EnableHeurekaVerifiedCustomers;
        settings.HeurekaSecretKey = model.HeurekaSecretKey;
        settings.EnableHeurekaWidget = model.EnableHeurekaWidget;
        settings.HeurekaWidgetKey = model.HeurekaWidgetKey;
        settings.HeurekaWidgetScript = model.HeurekaWidgetScript;
        settings.HeurekaWidgetTopOffset = model.HeurekaWidgetTopOffset;
        settings.HeurekaWidgetPosition = model.HeurekaWidgetPosition;
        settings.EnableHeurekaConversionTracking = model.EnableHeurekaConversionTracking;
        settings.HeurekaPublicKey = model.HeurekaPublicKey;
        settings.HeurekaConversionScriptProductDetail = model.HeurekaConversionScriptProductDetail;
        settings.HeurekaConversionScriptOrderCompleted = model.HeurekaConversionScriptOrderCompleted;

        // Per nopCommerce behavior, the value is saved for the scope when the override flag is set
        // or the scope is 0. Otherwise the store-specific entry is deleted, so the store falls
        // back to the shared value. The last argument, false, skips clearing the cache on each
        // call.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableFeed, model.EnableFeed_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TargetService, model.TargetService_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ProductCurrency, model.ProductCurrency_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.IncludeDiscounts, model.IncludeDiscounts_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TextLanguageCode, model.TextLanguageCode_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseAttributeCombinations, model.UseAttributeCombinations_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseSpecificationAttributes, model.UseSpecificationAttributes_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ImageSize, model.ImageSize_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.GenerateIntervalMinutes, model.GenerateIntervalMinutes_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MaxCpc, model.MaxCpc_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DefaultProductNameSource, model.DefaultProductNameSource_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DefaultCategoryName, model.DefaultCategoryName_OverrideForStore, storeScope, false);
        
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ConsentPopupText, model.ConsentPopupText_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ConsentCheckboxLabel, model.ConsentCheckboxLabel_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ConsentCheckboxMeaning, model.ConsentCheckboxMeaning_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableHeurekaVerifiedCustomers, model.EnableHeurekaVerifiedCustomers_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HeurekaSecretKey, model.HeurekaSecretKey_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableHeurekaWidget, model.EnableHeurekaWidget_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HeurekaWidgetKey, model.HeurekaWidgetKey_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HeurekaWidgetScript, model.HeurekaWidgetScript_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HeurekaWidgetTopOffset, model.HeurekaWidgetTopOffset_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HeurekaWidgetPosition, model.HeurekaWidgetPosition_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableHeurekaConversionTracking, model.EnableHeurekaConversionTracking_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HeurekaPublicKey, model.HeurekaPublicKey_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HeurekaConversionScriptProductDetail, model.HeurekaConversionScriptProductDetail_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HeurekaConversionScriptOrderCompleted, model.HeurekaConversionScriptOrderCompleted_OverrideForStore, storeScope, false);

        // One cache clear after all saves makes the next LoadSettingAsync, including the one in
        // the Configure call below, read the new values.
        await _settingService.ClearCacheAsync();
        
        // The success message is queued before rendering, so it appears on the page returned
        // below.
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // The page is rendered directly rather than redirected, which rebuilds the model and the
        // override flags from the values just saved.
        return await Configure();
    }

    /// <summary>
    /// Loads a delivery date by id. When none matches, it returns to Configure instead of showing
    /// an empty form. Only Id, Name and DisplayOrder are copied into the model.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> EditDeliveryDate(int id)
    {
        var deliveryDate = await _dateRangeService.GetDeliveryDateByIdAsync(id);
        if (deliveryDate == null)
            return RedirectToAction("Configure");

        var model = new DeliveryDateModel
        {
            Id = deliveryDate.Id,
            Name = deliveryDate.Name,
            DisplayOrder = deliveryDate.DisplayOrder
        };

        // The edit view is served from the plugin's own folder under Views/Heureka.
        return View("~/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/Views/Heureka/EditDeliveryDate.cshtml", model);
    }

    /// <summary>
    /// Loads a shipping method by id and redirects to Configure when none matches. Only Id, Name,
    /// Description and DisplayOrder are copied into the model.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> EditMethod(int id)
    {
        var method = await _shippingService.GetShippingMethodByIdAsync(id);
        if (method == null)
            return RedirectToAction("Configure");

        var model = new ShippingMethodModel
        {
            Id = method.Id,
            Name = method.Name,
            Description = method.Description,
            DisplayOrder = method.DisplayOrder
        };

        // This view lives under Views/Configure inside the plugin, not in the admin area's
        // shipping views.
        return View("~/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/Views/Configure/EditMethod.cshtml", model);
    }

    /// <summary>
    /// Builds the options for the product-name-source multi-select. The values produced here are
    /// exactly the tokens stored, joined by semicolons, in DefaultProductNameSource.
    /// </summary>
    private async Task<IList<SelectListItem>> GetProductNameSourcesAsync()
    {
        // The fixed product-name option always comes first, ahead of any specification attributes.
        var list = new List<SelectListItem>
        {
            new SelectListItem { Text = "Produkt: Název produktu", Value = "product_name" }
        };

        // Page index 0 with a page size of int.MaxValue fetches every specification attribute in a
        // single page.
        var attrs = await _specificationAttributeService.GetSpecificationAttributesAsync(0, int.MaxValue);
        // Each attribute's value embeds its Id, so attribute 12 becomes "spec_attr_12". Its label
        // is the attribute name, prefixed so it stands apart from the product-name option.
        list.AddRange(attrs.Select(a => new SelectListItem {
            Text = "Specifikační atribut: " + a.Name,
            Value = $"spec_attr_{a.Id}"
        }));

        return list;
    }
}
