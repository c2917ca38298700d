/*
 * Builds and saves the admin configuration page of the Heureka feed plugin on top of nopCommerce
 * settings. PrepareConfigurationModelAsync loads the plugin settings for the active store scope
 * and works out the public feed address from the store URL. It copies the setting values onto the
 * model and fills its dropdown lists. SaveConfigurationAsync reloads the same settings, copies the
 * posted values back, and saves each property with its per-store override flag before clearing the
 * setting cache once. Both methods read the store scope from the store context on their own. The
 * two shipping methods only pass fresh search models to the admin shipping model factory.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Date;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Shipping;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Services;

/// <summary>
/// Service for interacting with the HeurekaXMLFeed Nop plugin configuration page
/// </summary>
public class HeurekaXMLFeedConfigurationService : IHeurekaXMLFeedConfigurationService
{
    /// <summary>
    /// Dependencies set once by the constructor; the settings service and store context are shared
    /// by both the load path and the save path.
    /// </summary>
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ILocalizationService _localizationService;
    private readonly ISpecificationAttributeService _specificationAttributeService;
    private readonly ILanguageService _languageService;
    private readonly ICurrencyService _currencyService;
    private readonly IHeurekaCategoryService _heurekaCategoryService;
    private readonly IShippingModelFactory _shippingModelFactory;
    private readonly IDateRangeService _dateRangeService;
    private readonly IShippingService _shippingService;
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly IWebHelper _webHelper;
    private readonly IStoreService _storeService;
    
    /// <summary>
    /// Gets its services from dependency injection and only assigns them to the readonly fields; no
    /// work happens here.
    /// </summary>
    public HeurekaXMLFeedConfigurationService(ISettingService settingService,
        IStoreContext storeContext,
        ILocalizationService localizationService,
        ISpecificationAttributeService specificationAttributeService,
        ILanguageService languageService,
        ICurrencyService currencyService,
        IHeurekaCategoryService heurekaCategoryService,
        IShippingModelFactory shippingModelFactory,
        IDateRangeService dateRangeService,
        IShippingService shippingService,
        IProductService productService,
        ICategoryService categoryService,
        IWebHelper webHelper,
        IStoreService storeService)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _localizationService = localizationService;
        _specificationAttributeService = specificationAttributeService;
        _languageService = languageService;
        _currencyService = currencyService;
        _heurekaCategoryService = heurekaCategoryService;
        _shippingModelFactory = shippingModelFactory;
        _dateRangeService = dateRangeService;
        _shippingService = shippingService;
        _productService = productService;
        _categoryService = categoryService;
        _webHelper = webHelper;
        _storeService = storeService;
    }

    /// <summary>
    /// Get the configuration model
    /// </summary>
    /// <returns>Returns the configuration model</returns>
    public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        // The store scope is 0 when the admin edits settings for all stores, and a store id
        // otherwise. LoadSettingAsync then returns store-specific values where they exist, falling
        // back to the shared ones.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(storeScope);

        // No store has id 0, so for the all-stores scope the lookup yields null and the current
        // store is used to build the address instead.
        var store = await _storeService.GetStoreByIdAsync(storeScope) ?? await _storeContext.GetCurrentStoreAsync();
        // Trailing slashes are removed so the "/heureka/" that follows never gives a double slash.
        // A store URL ending in "/" becomes the same URL without it, and the web helper's store
        // location is used only when the store has no URL set.
        var storeUrl = !string.IsNullOrWhiteSpace(store.Url) ? store.Url.TrimEnd('/') : _webHelper.GetStoreLocation().TrimEnd('/');
        // A blank endpoint name falls back to "Feed". Leading slashes are stripped, so "/myfeed"
        // and "myfeed" both give the address ending "/heureka/myfeed"; trailing slashes are kept.
        var endpoint = string.IsNullOrWhiteSpace(settings.FeedEndpointName) ? "Feed" : settings.FeedEndpointName.TrimStart('/');

        // FeedAddress is the full public address, while FeedAddressCut is the same prefix without
        // the endpoint name. DefaultProductNameSource is kept as one ';'-joined string and split
        // back into a list here. A null setting gives an empty list, but an empty string gives a
        // list with one empty entry, because splitting "" returns a single element.
        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            FeedAddress = storeUrl + "/heureka/" + endpoint,
            FeedAddressCut = storeUrl + "/heureka/",

            EnableFeed = settings.EnableFeed,
            FeedEndpointName = settings.FeedEndpointName,
            SelectedFeedLanguage = settings.SelectedFeedLanguage,
            SelectedFeedCurrency = settings.SelectedFeedCurrency,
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
            FeedUrl = HeurekaXMLFeedDefaults.PluginPath + "heureka-feed.xml",
            AvailableProductNameSources = await GetProductNameSourcesAsync()
        };

        // Prepare selectlist items
        var heurekaCategories = await _heurekaCategoryService.GetAllCategoriesAsync();
        // A blank first entry with an empty value lets the dropdown show no selection. It is
        // inserted into the list returned by the Heureka category service before that list is
        // assigned to the model.
        heurekaCategories.Insert(0, new SelectListItem { Text = HeurekaXMLFeedDefaults.EmptySelectText, Value = "" });
        model.AvailableHeurekaCategories = heurekaCategories;

        // showHidden: true includes categories that are hidden from the storefront, so they appear
        // in the list as well.
        var categories = await _categoryService.GetAllCategoriesAsync(showHidden: true);
        model.AvailableCategories = categories.Select(x => new SelectListItem
        {
            Text = x.Name,
            Value = x.Id.ToString()
        }).ToList();
        // Inserted after the projection, so the empty placeholder sits above the first real
        // category at index 0.
        model.AvailableCategories.Insert(0, new SelectListItem { Text = HeurekaXMLFeedDefaults.EmptySelectText, Value = "" });

        // Only languages available to the store scope are offered. The option value is the
        // language's SEO code, not its numeric id.
        var languages = await _languageService.GetAllLanguagesAsync(storeId: storeScope);
        model.AvailableLanguages = languages.Select(l => new SelectListItem
        {
            Text = l.Name,
            Value = l.UniqueSeoCode
        }).ToList();

        // Currencies are limited to the store scope in the same way and keyed by their currency
        // code.
        var currencies = await _currencyService.GetAllCurrenciesAsync(storeId: storeScope);
        model.AvailableCurrencies = currencies.Select(c => new SelectListItem
        {
            Text = c.Name,
            Value = c.CurrencyCode
        }).ToList();

        // Text and value are the same constant for both choices, so the selected value is the
        // displayed text itself.
        model.AvailableConsentCheckboxMeanings = new List<SelectListItem>
        {
            new SelectListItem { Text = HeurekaXMLFeedDefaults.ConsentYesText, Value = HeurekaXMLFeedDefaults.ConsentYesText },
            new SelectListItem { Text = HeurekaXMLFeedDefaults.ConsentNoText, Value = HeurekaXMLFeedDefaults.ConsentNoText }
        };

        // Unlike the consent list, widget positions use separate display text and value constants.
        model.AvailableWidgetPositions = new List<SelectListItem>
        {
            new SelectListItem { Text = HeurekaXMLFeedDefaults.WidgetPositionLeftText, Value = HeurekaXMLFeedDefaults.WidgetPositionLeftValue },
            new SelectListItem { Text = HeurekaXMLFeedDefaults.WidgetPositionRightText, Value = HeurekaXMLFeedDefaults.WidgetPositionRightValue }
        };

        return model;
    }

    /// <summary>
    /// Builds the choices for product-name sources. The fixed product-name option "product_name"
    /// comes first, followed by one entry for each specification attribute, whose value is
    /// "spec_attr_" plus its id; an attribute with id 7 gives "spec_attr_7". These values are what
    /// DefaultProductNameSource stores, joined with ';'.
    /// </summary>
    private async Task<IList<SelectListItem>> GetProductNameSourcesAsync()
    {
        var list = new List<SelectListItem>
        {
            new SelectListItem { Text = "Produkt: Název produktu", Value = "product_name" }
        };

        // Page 0 with a page size of int.MaxValue loads every specification attribute in a single
        // page.
        var attrs = await _specificationAttributeService.GetSpecificationAttributesAsync(0, int.MaxValue);
        list.AddRange(attrs.Select(a => new SelectListItem {
            Text = "Specifikační atribut: " + a.Name,
            Value = $"spec_attr_{a.Id}"
        }));

        return list;
    }

    /// <summary>
    /// Save configuration
    /// </summary>
    /// <param name="model">Configuration model</param>
    public async Task SaveConfigurationAsync(ConfigurationModel model)
    {
        // Settings are reloaded for the current scope instead of being built from the model alone.
        // Properties that this method does not assign keep their stored values when the object is
        // saved.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<HeurekaXMLFeedSettings>(storeScope);

        settings.EnableFeed = model.EnableFeed;
        settings.FeedEndpointName = model.FeedEndpointName;
        settings.SelectedFeedLanguage = model.SelectedFeedLanguage;
        settings.SelectedFeedCurrency = model.SelectedFeedCurrency;
        settings.TargetService = model.TargetService;
        settings.ProductCurrency = model.ProductCurrency;
        settings.IncludeDiscounts = model.IncludeDiscounts;
        settings.TextLanguageCode = model.TextLanguageCode;
        settings.UseAttributeCombinations = model.UseAttributeCombinations;
        settings.UseSpecificationAttributes = model.UseSpecificationAttributes;
        settings.ImageSize = model.ImageSize;
        settings.GenerateIntervalMinutes = model.GenerateIntervalMinutes;
        settings.MaxCpc = model.MaxCpc;
        // This is the reverse of the split in PrepareConfigurationModelAsync: ["product_name",
        // "spec_attr_7"] is stored as "product_name;spec_attr_7". A null list is stored as an
        // empty string.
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

        // In a store scope, each call saves the store-specific value when its override flag is
        // set, and otherwise deletes it so the shared value applies. In the all-stores scope (0)
        // it saves the shared value. Passing false skips clearing the cache on every call; the
        // cache is cleared once at the end.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableFeed, model.EnableFeed_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FeedEndpointName, model.FeedEndpointName_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SelectedFeedLanguage, model.SelectedFeedLanguage_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SelectedFeedCurrency, model.SelectedFeedCurrency_OverrideForStore, storeScope, false);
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

        // Clearing once after all the saves means later loads see the new values and not cached
        // ones. Without this step, the false flags above would leave stale settings in the cache.
        await _settingService.ClearCacheAsync();
    }

    /// <summary>
    /// Get the dates ranges model
    /// </summary>
    /// <returns>Returns the dates ranges model</returns>
    public async Task<DatesRangesSearchModel> PrepareDatesRangesModelAsync()
    {
        // The empty search model is passed to the admin shipping factory, which fills it in; no
        // plugin settings are read here.
        var model = new DatesRangesSearchModel();
        return await _shippingModelFactory.PrepareDatesRangesSearchModelAsync(model);
    }
    
    /// <summary>
    /// Get the shipping methods model
    /// </summary>
    /// <returns>Returns the shipping methods model</returns>
    public async Task<ShippingMethodSearchModel> PrepareShippingMethodsModelAsync()
    {
        // Works the same way for shipping methods: a new search model goes to the shipping model
        // factory, and the factory's result is returned unchanged.
        var model = new ShippingMethodSearchModel();
        return await _shippingModelFactory.PrepareShippingMethodSearchModelAsync(model);
    }
}
