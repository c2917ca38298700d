/*
 * Builds and saves the admin configuration for the active store scope.
 * PrepareConfigurationModelAsync loads XMLFeedsSettings for that scope and derives the feed URLs
 * from a store's URL. It fills published language and currency dropdowns, adding fallback entries
 * if they are empty, and reads the override flags. SaveSettingsAsync loads the same scope's
 * settings and copies the form values in. It writes each field either as a store override or as
 * the shared value, then clears the setting cache.
 */
using Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.Settings;
using Fendalia.Plugin.Misc.XMLFeeds.Presentation.Models;
using Fendalia.Plugin.Misc.XMLFeeds.Services.Interfaces;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services.Implementations
{
    public class XmlFeedsAdminService : IXmlFeedsAdminService
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ILanguageService _languageService;
        private readonly ICurrencyService _currencyService;
        private readonly IStoreService _storeService;

        public XmlFeedsAdminService(
            ISettingService settingService,
            IStoreContext storeContext,
            ILanguageService languageService,
            ICurrencyService currencyService,
            IStoreService storeService)
        {
            _settingService = settingService;
            _storeContext = storeContext;
            _languageService = languageService;
            _currencyService = currencyService;
            _storeService = storeService;
        }

        /// <summary>
        /// Připraví model pro konfigurační stránku pluginu (načte nastavení, URL, jazyky a měny).
        /// </summary>

        public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
        {
            // Scope 0 is all stores. A store ID loads that store's values layered over the shared
            // ones.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<XMLFeedsSettings>(storeScope);
            // No store has ID 0, so in the all-stores scope the current store supplies the URL and
            // the language and currency lists.
            var store = await _storeService.GetStoreByIdAsync(storeScope)
                        ?? await _storeContext.GetCurrentStoreAsync();

            // A blank store URL falls back to the current store's. Trimming the trailing slash
            // keeps exactly one slash before "feed/".
            var baseUrl = !string.IsNullOrWhiteSpace(store.Url)
                ? store.Url.TrimEnd('/')
                : (await _storeContext.GetCurrentStoreAsync()).Url.TrimEnd('/');

            // This affects only the URL. A null setting shows "<base>/feed/feed", and the install
            // default "feeds/products" gives "<base>/feed/feeds/products". The raw setting still
            // goes into FeedAddress.
            var feedAddress = string.IsNullOrWhiteSpace(settings.FeedAddress)
                ? "feed"
                : settings.FeedAddress.TrimStart('/');

            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                EnableFeed = settings.EnableFeed,
                FeedAddress = settings.FeedAddress,
                FeedLanguage = settings.FeedLanguage,
                FeedCurrency = settings.FeedCurrency,
                FullFeedUrl = $"{baseUrl}/feed/{feedAddress}",
                FeedBaseUrl = $"{baseUrl}/feed/"
            };

            // Unpublished languages are dropped. A null FeedLanguage matches no code, so nothing
            // is preselected.
            var langs = await _languageService.GetAllLanguagesAsync(false, store.Id);
            model.AvailableLanguages = langs
                .Where(l => l.Published)
                .Select(l => new SelectListItem { Text = l.Name, Value = l.UniqueSeoCode, Selected = settings.FeedLanguage == l.UniqueSeoCode })
                .ToList();

            // The fallback is only a form choice. Nothing is stored until the form is posted.
            if (!model.AvailableLanguages.Any())
                model.AvailableLanguages.Add(new SelectListItem { Text = "Čeština", Value = "cs" });

            var currencies = await _currencyService.GetAllCurrenciesAsync(false, store.Id);
            model.AvailableCurrencies = currencies
                .Where(c => c.Published)
                .Select(c => new SelectListItem
                {
                    Text = $"{c.CurrencyCode} ({c.Name})",
                    Value = c.CurrencyCode,
                    Selected = settings.FeedCurrency == c.CurrencyCode
                })
                .ToList();

            if (!model.AvailableCurrencies.Any())
                model.AvailableCurrencies.Add(new SelectListItem { Text = "CZK", Value = "CZK" });

            // Override flags are looked up only for a specific store. In the all-stores scope they
            // stay false.
            if (storeScope > 0)
            {
                model.EnableFeed_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableFeed, storeScope);
                model.FeedAddress_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FeedAddress, storeScope);
                model.FeedLanguage_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FeedLanguage, storeScope);
                model.FeedCurrency_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FeedCurrency, storeScope);
            }

            return model;
        }

        /// <summary>
        /// Uloží nastavení pluginu z modelu.
        /// </summary>
        public async Task SaveSettingsAsync(ConfigurationModel model)
        {
            // The scope comes from the store context, not from the posted
            // ActiveStoreScopeConfiguration.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<XMLFeedsSettings>(storeScope);

            settings.EnableFeed = model.EnableFeed;
            // Slashes are trimmed at both ends, so "/feeds/products/" is stored as
            // "feeds/products". Null stays null.
            settings.FeedAddress = model.FeedAddress?.Trim('/');
            settings.FeedLanguage = model.FeedLanguage;
            settings.FeedCurrency = model.FeedCurrency;

            // For a store scope with the flag set, the value is saved for that store. With the
            // flag cleared, that store's override is removed so the shared value applies. Scope 0
            // saves the shared value. Cache clearing is deferred.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableFeed,
                model.EnableFeed_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FeedAddress,
                model.FeedAddress_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FeedLanguage,
                model.FeedLanguage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FeedCurrency,
                model.FeedCurrency_OverrideForStore, storeScope, false);

            // A single cache clear runs after all four writes, so the page reload after saving
            // reads the new values.
            await _settingService.ClearCacheAsync();
        }
    }
}
