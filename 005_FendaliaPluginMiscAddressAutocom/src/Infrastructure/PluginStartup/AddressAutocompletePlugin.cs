/*
 * Handles the plugin lifecycle. Install stores default settings with autocomplete switched on and
 * adds localization resources. Update refreshes those resources, and uninstall removes the
 * settings and every resource under the plugin's key prefix. It also returns the admin address of
 * the configuration page served by the AddressAutocomplete controller.
 */
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Infrastructure.PluginStartup
{
    public class AddressAutocompletePlugin(
        ISettingService settingService,
        ILocalizationService localizationService,
        IWebHelper webHelper,
        ILanguageService languageService) : BasePlugin, IMiscPlugin
    {
        private readonly ISettingService _settingService = settingService;
        private readonly ILocalizationService _localizationService = localizationService;
        private readonly IWebHelper _webHelper = webHelper;
        private readonly ILanguageService _languageService = languageService;

        public override async Task InstallAsync()
        {
            // ApiUrl and AuthorizationToken are saved unset until an admin fills them in on the
            // configure page.
            var settings = new AddressAutocompleteSettings
            {
                AutocompleteEnabled = true
            };

            await _settingService.SaveSettingAsync(settings);
            await LocalizationHelper.AddOrUpdateLocalizationAsync<AddressAutocompletePlugin>(_localizationService, _languageService);
            await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            await LocalizationHelper.AddOrUpdateLocalizationAsync<AddressAutocompletePlugin>(_localizationService, _languageService);
            await base.UpdateAsync(currentVersion, targetVersion);
        }

        public override async Task UninstallAsync()
        {
            await _settingService.DeleteSettingAsync<AddressAutocompleteSettings>();
            // This prefix also covers the menu title and field label keys, so they are removed
            // too; Admin.Plugins.Saved is outside it.
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.AddressAutocomplete");

            await base.UninstallAsync();
        }
        public override string GetConfigurationPageUrl()
        {
            // The path is appended with no separator, so it relies on the store location ending in
            // a slash.
            return $"{_webHelper.GetStoreLocation()}Admin/AddressAutocomplete/Configure";
        }
    }
}
