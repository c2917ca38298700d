/*
 * Moves the plugin settings between storage and the configure form for the store scope chosen in
 * admin. Preparing loads the settings for that scope into a model and, for a single store, marks
 * which fields have their own store value. Saving copies the form onto the loaded settings, writes
 * each field per store, and then clears the settings cache once.
 */
using Fendalia.Plugin.Misc.AddressAutocomplete.Presentation.Models;
using Fendalia.Plugin.Misc.AddressAutocomplete.Services.Interfaces;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Stores;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Services.Implementations
{
    public class AddressAutocompleteAdminService(
        ISettingService settingService,
        IStoreContext storeContext,
        IStoreService storeService) : IAddressAutocompleteAdminService
    {
        private readonly ISettingService _settingService = settingService;
        private readonly IStoreContext _storeContext = storeContext;

        public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<AddressAutocompleteSettings>(storeScope);

            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                AutocompleteEnabled = settings.AutocompleteEnabled,
                ApiUrl = settings.ApiUrl,
                AuthorizationToken = settings.AuthorizationToken
            };

            // Scope 0 means all stores, where nothing can be overridden, so the flags stay false;
            // for scope 2, each flag is true only if store 2 has its own entry for that field.
            if (storeScope > 0)
            {
                model.AutocompleteEnabled_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.AutocompleteEnabled, storeScope);
                model.ApiUrl_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.ApiUrl, storeScope);
                model.AuthorizationToken_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.AuthorizationToken, storeScope);
            }

            return model;
        }

        public async Task SaveSettingsAsync(ConfigurationModel model)
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<AddressAutocompleteSettings>(storeScope);

            // uložení vlastních hodnot pluginu
            settings.AutocompleteEnabled = model.AutocompleteEnabled;
            settings.ApiUrl = model.ApiUrl;
            settings.AuthorizationToken = model.AuthorizationToken;

            // Each call saves the field for the scope when its flag is set or the scope is 0, and
            // otherwise deletes the store's own entry so the store falls back to the shared value.
            // For example, scope 2 with ApiUrl_OverrideForStore false removes store 2's ApiUrl.
            // The false argument defers cache clearing to the single call below.
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.AutocompleteEnabled, model.AutocompleteEnabled_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.ApiUrl, model.ApiUrl_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(
                settings, x => x.AuthorizationToken, model.AuthorizationToken_OverrideForStore, storeScope, false);

            await _settingService.ClearCacheAsync(); // vyvolá reload AddressAutocompleteSettings
        }
    }
}
