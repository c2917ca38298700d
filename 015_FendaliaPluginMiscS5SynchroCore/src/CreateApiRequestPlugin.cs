/*
 * Hooks the plugin into nopCommerce's install lifecycle. Installing saves a settings record with
 * an empty API URL, uninstalling deletes it, and the configuration link points to the SynchroCore
 * controller's Configure action.
 */
using System.Threading.Tasks;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Core;

namespace Fendalia.Plugin.Misc.S5SynchroCore
{
    public class CreateApiRequestPlugin : BasePlugin, IMiscPlugin
    {
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
		private readonly IWebHelper _webHelper;

		public CreateApiRequestPlugin
            (
             ISettingService settingService, 
             ILocalizationService localizationService, 
             IWebHelper webHelper
            )
        {
            _settingService = settingService;
            _localizationService = localizationService;
			_webHelper = webHelper;
		}

        public override async Task InstallAsync()
        {
			// Saved for store 0, the shared scope; the empty URL makes ApiCallerFactory use its
			// fallback address until an admin stores one.
			await _settingService.SaveSettingAsync(
                new CreateApiRequestSettings() 
                { 
                    MS5ApiUrl = "" //default
                }, 
                0);

			await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
			await base.UpdateAsync(currentVersion, targetVersion);
        }

        public override async Task UninstallAsync()
        {
			//delete plugin settings
			await _settingService.DeleteSettingAsync<CreateApiRequestSettings>();

            await base.UninstallAsync();
        }

		public override string GetConfigurationPageUrl()
		{
			// The controller and action here match ConfigureController and ConfigureAction in
			// MenuItemEventConsumer.
			return _webHelper.GetStoreLocation() + "Admin/SynchroCore/Configure";
		}
	}
}
