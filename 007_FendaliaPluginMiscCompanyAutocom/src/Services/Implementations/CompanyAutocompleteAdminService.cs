/*
 * Moves plugin settings between storage and the configuration model, following nopCommerce's
 * per-store overrides. Both methods first read the active store scope and load the settings for
 * it. Preparing copies the values into the model and, for a specific store, records which values
 * that store holds itself. Saving copies the model values back and, for each value, either writes
 * it at the scope or removes the store entry, depending on the matching override flag. It then
 * clears the setting cache.
 */
using Fendalia.Plugin.Misc.CompanyAutocomplete.Presentation.Models;
using Fendalia.Plugin.Misc.CompanyAutocomplete.Services.Interfaces;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Stores;

namespace Fendalia.Plugin.Misc.CompanyAutocomplete.Services.Implementations
{
    /// <summary>
    /// Service for company Autocomplete in admin
    /// </summary>
    public class CompanyAutocompleteAdminService : ICompanyAutocompleteAdminService
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public CompanyAutocompleteAdminService(ISettingService settingService, IStoreContext storeContext, IStoreService storeService)
        {
            _settingService = settingService;
            _storeContext = storeContext;
        }

        /// <summary>
        /// Prepares a configuration model
        /// </summary>
        /// <returns>A task that contains the model</returns>
        public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
        {
            // Scope 0 means all stores, and a positive value is a single store id.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            // Loading for a store falls back to the shared value for any property that has no
            // store-specific entry.
            var settings = await _settingService.LoadSettingAsync<CompanyAutocompleteSettings>(storeScope);

            var model = new ConfigurationModel()
            {
                ActiveStoreScopeConfiguration = storeScope,
                AutocompleteEnabled = settings.AutocompleteEnabled,
                ApiUrl = settings.ApiUrl,
                AuthorizationToken = settings.AuthorizationToken
            };

            // Override flags have no meaning at all-store scope, so they stay false when
            // storeScope is 0.
            if (storeScope > 0)
            {
                // SettingExistsAsync checks for an entry stored at this store, which is what sets
                // an override apart from an inherited value.
                model.AutocompleteEnabled_OverrideForStore = await _settingService
                    .SettingExistsAsync(settings, x => x.AutocompleteEnabled, storeScope);

                model.ApiUrl_OverrideForStore = await _settingService
                    .SettingExistsAsync(settings, x => x.ApiUrl, storeScope);
                model.AuthorizationToken_OverrideForStore = await _settingService
                    .SettingExistsAsync(settings, x => x.AuthorizationToken, storeScope);
            }

            return model;
        }

        /// <summary>
        /// save new setting values
        /// </summary>
        /// <param name="model">configuration model</param>
        /// <returns> A task that represents the asynchronous operation</returns>
        public async Task SaveSettingsAsync(ConfigurationModel model)
        {
            // Scope is read from the store context, not from model.ActiveStoreScopeConfiguration,
            // so the save targets the scope that is active for the admin.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            var settings = await _settingService.LoadSettingAsync<CompanyAutocompleteSettings>(storeScope);

            settings.AutocompleteEnabled = model.AutocompleteEnabled;
            settings.ApiUrl = model.ApiUrl;
            settings.AuthorizationToken = model.AuthorizationToken;

            // With scope 0 or a set flag the value is written at that scope. With a store scope
            // and a cleared flag the store entry is deleted, so storeScope 2 with
            // ApiUrl_OverrideForStore false leaves store 2 using the shared ApiUrl. Passing false
            // defers cache clearing to the single call below.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AutocompleteEnabled, model.AutocompleteEnabled_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiUrl, model.ApiUrl_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AuthorizationToken, model.AuthorizationToken_OverrideForStore, storeScope, false);

            // Clearing once after all three writes makes later loads see the new values.
            await _settingService.ClearCacheAsync();
        }
    }
}
