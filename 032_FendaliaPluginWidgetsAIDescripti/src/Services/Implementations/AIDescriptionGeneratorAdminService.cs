/*
 * Moves the plugin settings between storage and the admin ConfigurationModel for whichever store
 * scope is active. PrepareConfigurationModelAsync loads the effective values, marks which ones the
 * selected store overrides, and adds fixed provider and language choices. SaveConfigurationAsync
 * copies the posted values back, writes each one per store, and then clears the settings cache
 * once. Both methods read the scope themselves, so they act on the same store only if the scope is
 * unchanged between showing the form and posting it.
 */
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Presentation.Models;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Services.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Services.Implementations;

public class AIDescriptionGeneratorAdminService : IAIDescriptionGeneratorAdminService
{
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ILanguageService _languageService;
    private readonly ILocalizationService _localizationService;

    public AIDescriptionGeneratorAdminService(
        ISettingService settingService,
        IStoreContext storeContext,
        ILanguageService languageService,
        ILocalizationService localizationService)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _languageService = languageService;
        _localizationService = localizationService;
    }

    public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<AIDescriptionGeneratorSettings>(storeScope);

        // The model shows effective values, so for a store without overrides these are the
        // all-stores values.
        var model = new ConfigurationModel
        {
            Provider = settings.Provider,
            ApiKey = settings.ApiKey,
            DefaultLanguage = settings.DefaultLanguage,
            PromptTemplate = settings.PromptTemplate,
            EnableAdminButton = settings.EnableAdminButton,
            ActiveStoreScopeConfiguration = storeScope
        };

        // Scope 0 is the all-stores configuration, where nothing can be overridden, so the flags
        // stay false.
        if (storeScope > 0)
        {
            // SettingExistsAsync is true only when a store-specific entry is stored for that key,
            // which is what ticks the override box on the page.
            model.Provider_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Provider, storeScope);
            model.ApiKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
            model.DefaultLanguage_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DefaultLanguage, storeScope);
            model.PromptTemplate_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.PromptTemplate, storeScope);
            model.EnableAdminButton_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableAdminButton, storeScope);
        }

        // Pevne definované možnosti, bez čtení z nopcommerce.com
        model.AvailableProviders = new List<SelectListItem>
        {
            new SelectListItem { Text = "OpenAI", Value = "OpenAI" },
            new SelectListItem { Text = "Azure OpenAI", Value = "AzureOpenAI" }
        };

        // Languages are offered as short codes such as cs, en and de, and the chosen code is what
        // DefaultLanguage holds after saving.
        model.AvailableLanguages = new List<SelectListItem>
        {
            new SelectListItem { Text = "Čeština", Value = "cs" },
            new SelectListItem { Text = "English", Value = "en" },
            new SelectListItem { Text = "Deutsch", Value = "de" }
        };

        return model;
    }

    /// <summary>
    /// Works on a freshly loaded settings object for the current scope, then persists the five
    /// edited properties one by one.
    /// </summary>
    public async Task SaveConfigurationAsync(ConfigurationModel model)
    {
        int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<AIDescriptionGeneratorSettings>(storeScope);

        // set values
        settings.Provider = model.Provider;
        settings.ApiKey = model.ApiKey;
        settings.DefaultLanguage = model.DefaultLanguage;
        settings.PromptTemplate = model.PromptTemplate;
        settings.EnableAdminButton = model.EnableAdminButton;

        // With the override flag set, or at scope 0, the value is stored for that scope. Otherwise
        // any store-specific entry is deleted, so the store falls back to the all-stores value.
        // The final false skips clearing the cache on each call.
        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.Provider,
            model.Provider_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.ApiKey,
            model.ApiKey_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.DefaultLanguage,
            model.DefaultLanguage_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.PromptTemplate,
            model.PromptTemplate_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.EnableAdminButton,
            model.EnableAdminButton_OverrideForStore,
            storeScope,
            false
        );

        // A single cache clear after all five writes lets later LoadSettingAsync calls see the new
        // values.
        await _settingService.ClearCacheAsync();
    }

}
