/*
 * Manages the plugin's lifecycle in nopCommerce. Install saves default settings with autocomplete
 * turned on and writes locale resources through a helper. Update rewrites those resources, and
 * uninstall deletes the settings and every resource under the plugin prefix. Each override does
 * its own work before it calls the base implementation. The configuration URL points the admin
 * plugin list to the controller's Configure action.
 */
using Fendalia.Nop.Utils;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Events;

namespace Fendalia.Plugin.Misc.CompanyAutocomplete.Infrastructure.PluginStartup
{
    /// <summary>
    /// Represents the Autocomplete plugin
    /// </summary>
    public class CompanyAutocompletePlugin : BasePlugin, IMiscPlugin
    {
        #region Fields

        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly IWebHelper _webHelper;
        private readonly ILanguageService _languageService;

        #endregion

        #region Ctor

        public CompanyAutocompletePlugin(ISettingService settingService, ILocalizationService localizationService, IWebHelper webHelper, ILanguageService languageService)
        {

            _settingService = settingService;
            _localizationService = localizationService;
            _webHelper = webHelper;
            _languageService = languageService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Install the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            //settings
            var settings = new CompanyAutocompleteSettings
            {
                AutocompleteEnabled = true
            };
            // Only AutocompleteEnabled is set, so ApiUrl and AuthorizationToken stay null in the
            // saved object until an admin fills them in on the configuration page.
            await _settingService.SaveSettingAsync(settings);

            // The same call runs again in UpdateAsync, so it has to cope with resources that
            // already exist.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<CompanyAutocompletePlugin>(_localizationService, _languageService);

            await base.InstallAsync();
        }

        /// <summary>
        /// Update the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            //locales
            await LocalizationHelper.AddOrUpdateLocalizationAsync<CompanyAutocompletePlugin>(_localizationService, _languageService);

            await base.UpdateAsync(currentVersion, targetVersion);
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            //settings
            await _settingService.DeleteSettingAsync<CompanyAutocompleteSettings>();

            //locales
            await _localizationService.DeleteLocaleResourcesAsync($"Plugins.Misc.CompanyAutocomplete");

            await base.UninstallAsync();
        }

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // The path is appended straight to the store location, so it relies on that location
            // ending in a slash.
            return $"{_webHelper.GetStoreLocation()}Admin/CompanyAutocomplete/Configure";
        }

        #endregion
    }
}
