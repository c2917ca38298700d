/*
 * Ties the invoice plugin into the nopCommerce plugin lifecycle. Install and update both refresh
 * the localized strings before the base step runs. Uninstall removes the saved invoice settings
 * and every locale resource under the Plugins.Misc.Invoice prefix. The configuration link points
 * to the admin Invoice controller.
 */
using Fendalia.Nop.Utils;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.Invoice
{
    public class InvoicePlugin : BasePlugin, IMiscPlugin
    {
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly ILanguageService _languageService;
        private readonly IWebHelper _webHelper;

        public InvoicePlugin(
            ISettingService settingService,
            ILocalizationService localizationService,
            ILanguageService languageService,
            IWebHelper webHelper)
        {
            _settingService = settingService;
            _localizationService = localizationService;
            _languageService = languageService;
            _webHelper = webHelper;
        }

        public override async Task InstallAsync()
        {

            // The same call runs on update, so strings are added or refreshed whether the plugin
            // is new or upgraded.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<InvoicePlugin>(_localizationService, _languageService);

            await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {

            await LocalizationHelper.AddOrUpdateLocalizationAsync<InvoicePlugin>(_localizationService, _languageService);

            await base.UpdateAsync(currentVersion, targetVersion);
        }

        public override async Task UninstallAsync()
        {
            await _settingService.DeleteSettingAsync<InvoiceSettings>();
            // Resources are removed by name prefix, so strings that belong to other plugins are
            // kept.
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.Invoice");

            await base.UninstallAsync();
        }

        public override string GetConfigurationPageUrl()
        {
            // GetStoreLocation returns the store address with a trailing slash, so none is added
            // before Admin.
            return $"{_webHelper.GetStoreLocation()}Admin/Invoice/Configure";
        }
    }
}
