/*
 * Connects the configuration form to the plugin's stored settings for the active store scope.
 * Preparing the form loads XMLFeedsSettings for that scope and derives the public feed URLs from
 * the store URL. It also offers the store's published languages and currencies, with fallbacks,
 * and reads the per-store override flags. Saving loads the same scoped settings and copies the
 * form values in. It then writes each field as overridable per store and clears the settings cache
 * once at the end.
 */
using Fendalia.Plugin.Misc.XMLFeeds.Models;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services;

/// <summary>
/// Služba pro admin konfiguraci XML pluginu
/// </summary>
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

    public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<XMLFeedsSettings>(storeScope);

        // If no store is found for the scope id, the current store is used instead, so the later
        // reads of store.Id and store.Url have a store.
        var store = await _storeService.GetStoreByIdAsync(storeScope)
                    ?? await _storeContext.GetCurrentStoreAsync();

        var storeUrl = !string.IsNullOrWhiteSpace(store.Url)
            ? store.Url.TrimEnd('/')
            : (await _storeContext.GetCurrentStoreAsync()).Url.TrimEnd('/');
        // Example: a store URL ending in a slash is trimmed, and FeedAddress "/products" becomes
        // "products", giving FullFeedUrl <storeUrl>/feed/products. An empty address falls back to
        // "feed", giving <storeUrl>/feed/feed.
        var feedPath = string.IsNullOrWhiteSpace(settings.FeedAddress) ? "feed" : settings.FeedAddress.TrimStart('/');

        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            EnableFeed = settings.EnableFeed,
            FeedAddress = settings.FeedAddress,
            FeedLanguage = settings.FeedLanguage,
            FeedCurrency = settings.FeedCurrency,
            FullFeedUrl = $"{storeUrl}/feed/{feedPath}",
            FeedBaseUrl = $"{storeUrl}/feed/"
        };

        // Available languages
        var languages = await _languageService.GetAllLanguagesAsync(storeId: store.Id);
        // Only published languages are offered, keyed by their SEO code; the stored FeedLanguage
        // pre-selects the matching item.
        model.AvailableLanguages = languages.Where(l => l.Published).Select(l => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem
        {
            Text = l.Name,
            Value = l.UniqueSeoCode,
            Selected = settings.FeedLanguage == l.UniqueSeoCode
        }).ToList();

        // When no language is published, a single Czech entry with code cs keeps the dropdown
        // non-empty.
        if (!model.AvailableLanguages.Any())
        {
            model.AvailableLanguages.Add(new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem { Text = "Čeština", Value = "cs" });
        }

        // Available currencies
        var currencies = await _currencyService.GetAllCurrenciesAsync(storeId: store.Id);
        model.AvailableCurrencies = currencies.Where(c => c.Published).Select(c => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem
        {
            Text = $"{c.CurrencyCode} ({c.Name})",
            Value = c.CurrencyCode,
            Selected = settings.FeedCurrency == c.CurrencyCode
        }).ToList();

        // Same fallback for currencies: a lone CZK entry when none is published.
        if (!model.AvailableCurrencies.Any())
        {
            model.AvailableCurrencies.Add(new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem { Text = "CZK", Value = "CZK" });
        }

        // Per-store overrides
        if (storeScope > 0)
        {
            // The flags are read only for a specific store scope; each is true when a
            // store-specific value exists. At scope 0 they stay false.
            model.EnableFeed_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableFeed, storeScope);
            model.FeedAddress_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FeedAddress, storeScope);
            model.FeedLanguage_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FeedLanguage, storeScope);
            model.FeedCurrency_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FeedCurrency, storeScope);
        }

        return model;
    }

    public async Task SaveSettingsAsync(ConfigurationModel model)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<XMLFeedsSettings>(storeScope);

        settings.EnableFeed = model.EnableFeed;
        // Slashes are stripped from both ends, so "/products/" is stored as "products"; null stays
        // null.
        settings.FeedAddress = model.FeedAddress?.Trim('/');
        settings.FeedLanguage = model.FeedLanguage;
        settings.FeedCurrency = model.FeedCurrency;

        // The override flag decides, per field, whether a store-specific value is kept for the
        // scoped store. Cache clearing is turned off here and done once below, after all four
        // writes.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableFeed, model.EnableFeed_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FeedAddress, model.FeedAddress_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FeedLanguage, model.FeedLanguage_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FeedCurrency, model.FeedCurrency_OverrideForStore, storeScope, false);

        await _settingService.ClearCacheAsync();
    }
}
