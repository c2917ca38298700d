/*
 * Connects the plugin to the platform's plugin lifecycle. Installing saves a
 * SynchroOrderJobSettings record with OrderSyncDays set to 10, and uninstalling deletes that
 * record again. The admin configuration link is built from the current store location.
 */
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.S5SynchroOrder
{
    public class SynchroOrderJobPlugin : BasePlugin, IMiscPlugin
    {
        #region ctor

        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Used only to build the configuration page URL.
        /// </summary>
        private readonly IWebHelper _webHelper;

        public SynchroOrderJobPlugin(
            ISettingService settingService,
            ILocalizationService localizationService,
            IWebHelper webHelper)
        {
            _settingService = settingService;
            _localizationService = localizationService;
            _webHelper = webHelper;
        }
        #endregion

        #region methods

        /// <summary>
        /// Install plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            //settings
            var settings = new SynchroOrderJobSettings
            {
                OrderSyncDays = 10
            };
            // The settings are saved before the base install step runs, so the 10-day default
            // already exists when that step executes.
            await _settingService.SaveSettingAsync(settings);

            await base.InstallAsync();
        }

        /// <summary>
        /// Adds no upgrade steps of its own and leaves version changes to the base implementation.
        /// </summary>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            await base.UpdateAsync(currentVersion, targetVersion);
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            //settings
            await _settingService.DeleteSettingAsync<SynchroOrderJobSettings>();

            await base.UninstallAsync();
        }

        #endregion


        /// <summary>
        /// Gets a URL for the configuration page
        /// </summary>
        /// <returns></returns>
        public override string GetConfigurationPageUrl()
        {
            // The store location is expected to end with a slash, so the relative admin route is
            // appended to it directly.
            return _webHelper.GetStoreLocation() + $"Admin/SynchroOrderJob/Configure";
        }
    }
}
