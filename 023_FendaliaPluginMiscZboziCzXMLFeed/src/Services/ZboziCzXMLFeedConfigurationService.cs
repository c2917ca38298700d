/*
 * Builds the admin configuration model for this XML feed plugin and saves it back, using
 * nopCommerce's per-store settings. PrepareConfigurationModelAsync loads the settings for the
 * active store scope and copies every value into the model. It then fills the dropdown lists for
 * categories, currencies, languages and product-name sources, and for a concrete store it flags
 * which values that store overrides. SaveConfigurationAsync reloads the settings for the same
 * scope, copies the posted model back, writes each property with per-store override handling and
 * clears the setting cache once at the end. The two shipping methods only pass fresh search models
 * to the admin shipping model factory.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Shipping;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services
{
    /// <summary>
    /// Represents ZboziCzXMLFeedConfigurationService
    /// </summary>
    public class ZboziCzXMLFeedConfigurationService : IZboziCzXMLFeedConfigurationService
    {
        #region Fields

        /// <summary>
        /// The service keeps no state of its own. Every value it reads or writes goes through
        /// _settingService, keyed by the store scope taken fresh from _storeContext on each call.
        /// </summary>
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ILanguageService _languageService;
        private readonly ICurrencyService _currencyService;
        /// <summary>
        /// Used only by the two shipping search-model methods at the end of the class.
        /// </summary>
        private readonly IShippingModelFactory _shippingModelFactory;
        private readonly IZboziCzCategoryService _zboziCzCategoryService;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        /// <summary>
        /// _webHelper and _storeService are used only to work out the feed address shown on the
        /// configuration page.
        /// </summary>
        private readonly global::Nop.Core.IWebHelper _webHelper;
        private readonly IStoreService _storeService;

        #endregion

        #region Ctor

        /// <summary>
        /// The constructor only stores the injected dependencies and performs no checks or work of
        /// its own.
        /// </summary>
        public ZboziCzXMLFeedConfigurationService(ISettingService settingService,
            IStoreContext storeContext,
            ILanguageService languageService,
            ICurrencyService currencyService,
            IShippingModelFactory shippingModelFactory,
            IZboziCzCategoryService zboziCzCategoryService,
            ISpecificationAttributeService specificationAttributeService,
            global::Nop.Core.IWebHelper webHelper,
            IStoreService storeService)
        {
            _settingService = settingService;
            _storeContext = storeContext;
            _languageService = languageService;
            _currencyService = currencyService;
            _shippingModelFactory = shippingModelFactory;
            _zboziCzCategoryService = zboziCzCategoryService;
            _specificationAttributeService = specificationAttributeService;
            _webHelper = webHelper;
            _storeService = storeService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the settings for the current admin store scope and turns them into a form model
        /// with its option lists and override flags. Every setting property copied here also has a
        /// copy-back line and a save call in SaveConfigurationAsync. A new setting must be added in
        /// all three places, or it will either not show on the form or not persist.
        /// </summary>
        public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
        {
            // In nopCommerce a scope of 0 means the shared, all-stores configuration. Any positive
            // value is the id of the store being edited.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // For a positive scope, the loaded object holds store-specific values where they exist
            // and the shared values otherwise. The form therefore always shows the effective
            // values for that store.
            var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(storeScope);

            // Resolve the correct base URL to display in the UI.
            var store = await _storeService.GetStoreByIdAsync(storeScope) ?? await _storeContext.GetCurrentStoreAsync();
            // Prefers the store's configured URL and falls back to the web helper's store location
            // when it is blank. For scope 0 the id lookup finds no store, so the current store is
            // used instead. The trailing slash is trimmed because the addresses below add their
            // own "/", and a slash-terminated URL would otherwise give a double slash.
            var storeBase = !string.IsNullOrWhiteSpace(store?.Url)
                ? store.Url.TrimEnd('/')
                : _webHelper.GetStoreLocation().TrimEnd('/');

            // A blank endpoint name falls back to "Feed". A leading slash is removed so that
            // "/myfeed" and "myfeed" both give the address base + "/zbozicz/myfeed". The raw,
            // untrimmed setting is still what the model's FeedEndpointName shows.
            var endpoint = string.IsNullOrWhiteSpace(settings.FeedEndpointName)
                ? "Feed"
                : settings.FeedEndpointName.TrimStart('/');

            // DefaultProductNameSource is stored as one ';'-joined string and split into a list
            // here; the reverse join is done in SaveConfigurationAsync. "a;b" becomes ["a","b"],
            // and null becomes an empty list. An empty string becomes a list holding one empty
            // entry, because string.Split on "" returns a single element.
            var model = new ConfigurationModel()
            {
                ActiveStoreScopeConfiguration = storeScope,
                FeedAddressCut = $"{storeBase}/zbozicz/",
                FeedAddress = $"{storeBase}/zbozicz/{endpoint}",
                EnableFeed = settings.EnableFeed,
                EnableTesting = settings.EnableTesting,
                FeedEndpointName = settings.FeedEndpointName,
                SelectedFeedLanguage = settings.SelectedFeedLanguage,
                SelectedFeedCurrency = settings.SelectedFeedCurrency,
                ProductCurrency = settings.ProductCurrency,
                IncludeDiscounts = settings.IncludeDiscounts,
                TextLanguageCode = settings.TextLanguageCode,
                UseAttributeCombinations = settings.UseAttributeCombinations,
                UseSpecificationAttributes = settings.UseSpecificationAttributes,
                ImageSize = settings.ImageSize,
                GenerateIntervalMinutes = settings.GenerateIntervalMinutes,
                MaxCpc = settings.MaxCpc,
                MaxCpcInOffers = settings.MaxCpcInOffers,
                DefaultProductNameSource = settings.DefaultProductNameSource?.Split(';').ToList() ?? new List<string>(),
                DefaultCategoryName = settings.DefaultCategoryName,
                ConsentPopupText = settings.ConsentPopupText,
                ConsentCheckboxLabel = settings.ConsentCheckboxLabel,
                ConsentCheckboxMeaning = settings.ConsentCheckboxMeaning,
                EnableCustomerReviews = settings.EnableCustomerReviews,
                EnableZboziCzConversionTracking = settings.EnableZboziCzConversionTracking,
                EstablishmentID = settings.EstablishmentID,
                SklikConversionCodeID = settings.SklikConversionCodeID,
                ZboziCzPrivateKey = settings.ZboziCzPrivateKey,
                TrackingType = settings.TrackingType,
                ZboziCzConversionScript = settings.ZboziCzConversionScript,
                EnableRetargeting = settings.EnableRetargeting,
                RetargetingID = settings.RetargetingID,
                RetargetingScript = settings.RetargetingScript,
                AvailableConsentCheckboxMeanings = new List<SelectListItem>()
                {
                    new SelectListItem(){ Text = ZboziCzXMLFeedDefaults.ConsentYesText, Value = ZboziCzXMLFeedDefaults.ConsentYesText },
                    new SelectListItem(){ Text = ZboziCzXMLFeedDefaults.ConsentNoText, Value = ZboziCzXMLFeedDefaults.ConsentNoText }
                },
                AvailableTrackingTypes = new List<SelectListItem>()
                {
                    new SelectListItem(){ Text = ZboziCzXMLFeedDefaults.TrackingStandardText, Value = ZboziCzXMLFeedDefaults.TrackingStandardValue },
                    new SelectListItem(){ Text = ZboziCzXMLFeedDefaults.TrackingAdvancedText, Value = ZboziCzXMLFeedDefaults.TrackingAdvancedValue }
                },
                AvailableProductNameSources = await GetProductNameSourcesAsync()
            };

            // A no-selection entry with an empty value is inserted at index 0, so it heads the
            // category dropdown ahead of the categories returned by the category service.
            model.AvailableZboziCategories = await _zboziCzCategoryService.GetAllCategoriesAsync();
            model.AvailableZboziCategories.Insert(0,
                new SelectListItem { Text = ZboziCzXMLFeedDefaults.EmptySelectText, Value = "" });

            // Currencies are limited to those available for the scope. The entry whose code equals
            // the saved SelectedFeedCurrency is pre-selected. If the saved code matches none,
            // nothing is marked and the browser shows the first option.
            var allCurrencies = await _currencyService.GetAllCurrenciesAsync(storeId: storeScope);
            model.AvailableFeedCurrencies = allCurrencies.Select(c => new SelectListItem()
            {
                Text = c.Name,
                Value = c.CurrencyCode,
                Selected = c.CurrencyCode == settings.SelectedFeedCurrency
            }).ToList();

            // When the store has no currencies, a single default-code entry is added so the
            // dropdown is never empty. That entry is not marked selected.
            if (!model.AvailableFeedCurrencies.Any())
                model.AvailableFeedCurrencies.Add(new SelectListItem()
                {
                    Text = ZboziCzXMLFeedDefaults.DefaultCurrencyCode,
                    Value = ZboziCzXMLFeedDefaults.DefaultCurrencyCode
                });

            // Languages are matched to the saved value by UniqueSeoCode, so the setting holds a
            // language's SEO code rather than its id.
            var allLanguages = await _languageService.GetAllLanguagesAsync(storeId: storeScope);
            model.AvailableFeedLanguages = allLanguages.Select(l => new SelectListItem()
            {
                Text = l.Name,
                Value = l.UniqueSeoCode,
                Selected = l.UniqueSeoCode == settings.SelectedFeedLanguage
            }).ToList();

            // Same fallback as for currencies: with no languages a single default entry keeps the
            // dropdown usable.
            if (!model.AvailableFeedLanguages.Any())
                model.AvailableFeedLanguages.Add(new SelectListItem()
                {
                    Text = ZboziCzXMLFeedDefaults.DefaultLanguageText,
                    Value = ZboziCzXMLFeedDefaults.DefaultLanguageCode
                });

            // Override flags only mean something for a concrete store. At scope 0 there is nothing
            // to override, so the flags keep their default values. Each check asks whether a value
            // for that property is stored under this store id, not whether it differs from the
            // shared value.
            if (storeScope > 0)
            {
                // Each lambda must name the same setting property as its flag. A mismatched pair
                // would show or hide the override checkbox according to a different setting.
                model.EnableFeed_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableFeed, storeScope);
                model.EnableTesting_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableTesting, storeScope);
                model.FeedEndpointName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FeedEndpointName, storeScope);
                model.SelectedFeedLanguage_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SelectedFeedLanguage, storeScope);
                model.SelectedFeedCurrency_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SelectedFeedCurrency, storeScope);
                model.ProductCurrency_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ProductCurrency, storeScope);
                model.IncludeDiscounts_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.IncludeDiscounts, storeScope);
                model.TextLanguageCode_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TextLanguageCode, storeScope);
                model.UseAttributeCombinations_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UseAttributeCombinations, storeScope);
                model.UseSpecificationAttributes_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UseSpecificationAttributes, storeScope);
                model.ImageSize_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ImageSize, storeScope);
                model.GenerateIntervalMinutes_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.GenerateIntervalMinutes, storeScope);
                model.MaxCpc_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MaxCpc, storeScope);
                model.MaxCpcInOffers_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MaxCpcInOffers, storeScope);
                model.DefaultProductNameSource_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DefaultProductNameSource, storeScope);
                model.DefaultCategoryName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DefaultCategoryName, storeScope);
                model.ConsentPopupText_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ConsentPopupText, storeScope);
                model.ConsentCheckboxLabel_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ConsentCheckboxLabel, storeScope);
                model.ConsentCheckboxMeaning_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ConsentCheckboxMeaning, storeScope);
                model.EnableCustomerReviews_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableCustomerReviews, storeScope);
                model.EnableZboziCzConversionTracking_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableZboziCzConversionTracking, storeScope);
                model.EstablishmentID_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EstablishmentID, storeScope);
                model.SklikConversionCodeID_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SklikConversionCodeID, storeScope);
                model.ZboziCzPrivateKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ZboziCzPrivateKey, storeScope);
                model.TrackingType_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TrackingType, storeScope);
                model.ZboziCzConversionScript_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ZboziCzConversionScript, storeScope);
                model.EnableRetargeting_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableRetargeting, storeScope);
                model.RetargetingID_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.RetargetingID, storeScope);
                model.RetargetingScript_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.RetargetingScript, storeScope);
            }

            // The model returned here is what the admin view binds to. The posted version comes
            // back to SaveConfigurationAsync.
            return model;
        }

        /// <summary>
        /// Builds the options for the product-name source picker. The list starts with one fixed
        /// entry and adds one entry per specification attribute. An attribute's text is a fixed
        /// prefix plus its name, and its value is a value prefix plus its id. Attribute id 7
        /// therefore yields the value prefix followed by "7". These values are what
        /// DefaultProductNameSource stores.
        /// </summary>
        private async Task<IList<SelectListItem>> GetProductNameSourcesAsync()
        {
            var sources =
                new List<SelectListItem>()
                {
                    new SelectListItem()
                    {
                        Text = ZboziCzXMLFeedDefaults.ProductNameSourceText,
                        Value = ZboziCzXMLFeedDefaults.ProductNameSourceValue
                    }
                };

            // Page index 0 with page size int.MaxValue loads every specification attribute in a
            // single page. With many attributes, the dropdown grows to match.
            var specificationAttributes = await _specificationAttributeService.GetSpecificationAttributesAsync(0, int.MaxValue);

            // The fixed entry was added first, so it always remains the first option, ahead of the
            // attribute-based ones.
            sources.AddRange(specificationAttributes.Select(a =>
            new SelectListItem()
            {
                Text = ZboziCzXMLFeedDefaults.SpecificationAttributePrefixText + a.Name,
                Value = $"{ZboziCzXMLFeedDefaults.SpecificationAttributeValuePrefix}{a.Id}"
            }));

            return sources;
        }

        /// <summary>
        /// Writes a posted configuration model back to settings for the current admin store scope.
        /// The scope is read again here rather than taken from the model's
        /// ActiveStoreScopeConfiguration. If the admin switched stores between loading and posting,
        /// the values go to the currently active scope.
        /// </summary>
        public async Task SaveConfigurationAsync(ConfigurationModel model)
        {
            // Must be the same scope that the SaveSettingOverridablePerStoreAsync calls below
            // receive, because it decides whether values are shared or store-specific.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            // Loading the settings first yields an object of the right type for the scope. Every
            // property listed below is then replaced from the model.
            var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(storeScope);

            settings.EnableFeed = model.EnableFeed;
            settings.EnableTesting = model.EnableTesting;
            settings.FeedEndpointName = model.FeedEndpointName;
            settings.SelectedFeedLanguage = model.SelectedFeedLanguage;
            settings.SelectedFeedCurrency = model.SelectedFeedCurrency;
            settings.ProductCurrency = model.ProductCurrency;
            settings.IncludeDiscounts = model.IncludeDiscounts;
            settings.TextLanguageCode = model.TextLanguageCode;
            settings.UseAttributeCombinations = model.UseAttributeCombinations;
            settings.UseSpecificationAttributes = model.UseSpecificationAttributes;
            settings.ImageSize = model.ImageSize;
            settings.GenerateIntervalMinutes = model.GenerateIntervalMinutes;
            settings.MaxCpc = model.MaxCpc;
            settings.MaxCpcInOffers = model.MaxCpcInOffers;
            // Joins the selected sources with ';', the inverse of the split in
            // PrepareConfigurationModelAsync: ["a","b"] is saved as "a;b". A null selection is
            // stored as an empty string rather than null.
            settings.DefaultProductNameSource = model.DefaultProductNameSource != null ? string.Join(";", model.DefaultProductNameSource) : string.Empty;
            settings.DefaultCategoryName = model.DefaultCategoryName;
            settings.ConsentPopupText = model.ConsentPopupText;
            settings.ConsentCheckboxLabel = model.ConsentCheckboxLabel;
            settings.ConsentCheckboxMeaning = model.ConsentCheckboxMeaning;
            settings.EnableCustomerReviews = model.EnableCustomerReviews;
            settings.EnableZboziCzConversionTracking = model.EnableZboziCzConversionTracking;
            settings.EstablishmentID = model.EstablishmentID;
            settings.SklikConversionCodeID = model.SklikConversionCodeID;
            settings.ZboziCzPrivateKey = model.ZboziCzPrivateKey;
            settings.TrackingType = model.TrackingType;
            settings.ZboziCzConversionScript = model.ZboziCzConversionScript;
            settings.EnableRetargeting = model.EnableRetargeting;
            settings.RetargetingID = model.RetargetingID;
            settings.RetargetingScript = model.RetargetingScript;

            // For scope 0, or when the override box is ticked, the value is saved under the scope.
            // When a store scope is active and the box is unticked, any store-specific value is
            // deleted, so the store falls back to the shared value. The final false argument skips
            // the per-call cache clear, so it is done once after all the writes.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableFeed, model.EnableFeed_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableTesting, model.EnableTesting_OverrideForStore, storeScope, false);
            // FeedEndpointName is saved exactly as posted. The default "Feed" and the trimming of
            // a leading slash are applied only when the page builds the displayed address.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FeedEndpointName, model.FeedEndpointName_OverrideForStore, storeScope, false); 
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SelectedFeedLanguage, model.SelectedFeedLanguage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SelectedFeedCurrency, model.SelectedFeedCurrency_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ProductCurrency, model.ProductCurrency_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.IncludeDiscounts, model.IncludeDiscounts_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TextLanguageCode, model.TextLanguageCode_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseAttributeCombinations, model.UseAttributeCombinations_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseSpecificationAttributes, model.UseSpecificationAttributes_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ImageSize, model.ImageSize_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.GenerateIntervalMinutes, model.GenerateIntervalMinutes_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MaxCpc, model.MaxCpc_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MaxCpcInOffers, model.MaxCpcInOffers_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DefaultProductNameSource, model.DefaultProductNameSource_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DefaultCategoryName, model.DefaultCategoryName_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ConsentPopupText, model.ConsentPopupText_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ConsentCheckboxLabel, model.ConsentCheckboxLabel_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ConsentCheckboxMeaning, model.ConsentCheckboxMeaning_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableCustomerReviews, model.EnableCustomerReviews_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableZboziCzConversionTracking, model.EnableZboziCzConversionTracking_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EstablishmentID, model.EstablishmentID_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SklikConversionCodeID, model.SklikConversionCodeID_OverrideForStore, storeScope, false);
            // Like every other value, the private key follows the override flag. An unticked flag
            // under a store scope removes the store's own key and leaves only the shared one in
            // effect.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ZboziCzPrivateKey, model.ZboziCzPrivateKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TrackingType, model.TrackingType_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ZboziCzConversionScript, model.ZboziCzConversionScript_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableRetargeting, model.EnableRetargeting_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.RetargetingID, model.RetargetingID_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.RetargetingScript, model.RetargetingScript_OverrideForStore, storeScope, false);

            // One cache clear after all the writes, so later setting loads read the new values
            // instead of cached ones. Skipping it would leave stale settings in use until the
            // cache expired.
            await _settingService.ClearCacheAsync();
        }

        /// <summary>
        /// Returns a delivery date range search model prepared by the admin shipping model factory
        /// from a new, empty instance. No plugin settings are involved.
        /// </summary>
        public async Task<DatesRangesSearchModel> PrepareDatesRangesModelAsync()
        {
            return await _shippingModelFactory.PrepareDatesRangesSearchModelAsync(new DatesRangesSearchModel());
        }

        /// <summary>
        /// Returns a shipping method search model prepared the same way, through the admin shipping
        /// model factory, from a fresh instance.
        /// </summary>
        public async Task<ShippingMethodSearchModel> PrepareShippingMethodsModelAsync()
        {
            return await _shippingModelFactory.PrepareShippingMethodSearchModelAsync(new ShippingMethodSearchModel());
        }

        #endregion
    }
}
