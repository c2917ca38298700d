/*
 * Registers the export as a nopCommerce misc plugin: on install it stores default feed settings
 * and loads localized strings, on update it reloads those strings, and it points the admin to its
 * configure page.
 */
using System.Threading.Tasks;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Localization;
using Nop.Services.Configuration;
using Fendalia.Nop.Utils;


namespace Fendalia.Plugin.Misc.GeneralExport
{
    public class GeneralExportPlugin : BasePlugin, IMiscPlugin
    {
        private readonly IWebHelper _webHelper;
        private readonly ILocalizationService _localizationService;
        private readonly ILanguageService _languageService;
        private readonly ISettingService _settingService;

        public GeneralExportPlugin(IWebHelper webHelper,
            ILocalizationService localizationService,
            IScheduleTaskService heurekaScheduledTask,
            ILanguageService languageService,
            ISettingService settingService)
        {
            _webHelper = webHelper;
            _localizationService = localizationService;
            _languageService = languageService;
            _settingService = settingService;
        }
        
        public override async Task InstallAsync()
        {
            // Defaults are saved once at install: the feed starts enabled, with the relative
            // address feeds/products.
            var config = new GeneralExportSettings()
            {
                FeedAddress = "feeds/products",
                EnableFeed = true
            };

            await _settingService.SaveSettingAsync(config);
            // Loads localization resources through the shared helper, keyed to this plugin type.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<GeneralExportPlugin>(_localizationService, _languageService);
            await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            // This runs again on each update so the resource strings match the installed code.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<GeneralExportPlugin>(_localizationService, _languageService);
            await base.UpdateAsync(currentVersion, targetVersion);

        }

        /// <summary>
        /// Only the base uninstall runs, so the saved settings and localized strings are left in
        /// place.
        /// </summary>
        public override async Task UninstallAsync()
        {
            await base.UninstallAsync();
        }

        public override string GetConfigurationPageUrl()
        {
            // The admin Configure route is appended directly to the store's base URL from the web
            // helper.
            return $"{_webHelper.GetStoreLocation()}Admin/GeneralExport/Configure";
        }
    }
}
