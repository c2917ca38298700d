/*
 * Registers the plugin with nopCommerce as a widget. Install loads locale resources and saves a
 * default settings record, update reloads the resources, and uninstall deletes the settings and
 * resources; in each case the base class runs after these steps. The only widget zone it offers is
 * the admin customer details block, which PriceListViewComponent renders. The configuration link
 * points to an admin DataSynchronization route under the current store location.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.ViewComponents;
using Microsoft.AspNetCore.Http.Features;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization
{
    public class DataSynchronizationPlugin : BasePlugin, IWidgetPlugin
    {
        #region Fields

        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly ILanguageService _languageService;
        private readonly IWebHelper _webHelper;

        #endregion Fields

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="settingService"></param>
        /// <param name="localizationService"></param>
        /// <param name="languageService"></param>
        /// <param name="webHelper"></param>
        public DataSynchronizationPlugin(ISettingService settingService, ILocalizationService localizationService,
            ILanguageService languageService, IWebHelper webHelper)
        {
            _settingService = settingService;
            _localizationService = localizationService;
            _webHelper = webHelper;
            _languageService = languageService;
        }

        #endregion Ctor

        public override async Task InstallAsync()
        {
            // Locale resources are loaded through the shared helper, typed by this plugin class,
            // before any settings are saved.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<DataSynchronizationPlugin>(_localizationService, _languageService);

            // Seeds the defaults: an empty MS5ApiUrl, LowestPricePriority off and an OrderSyncDays
            // value of 10.
            var dataSyncSettings = new DataSynchronizationSettings
            {
                MS5ApiUrl = "",
                LowestPricePriority = false,
                OrderSyncDays = 10,
            };

            await _settingService.SaveSettingAsync(dataSyncSettings);


            await base.InstallAsync();
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        /// <returns></returns>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            // Update runs the same resource load as install, so it picks up new or changed strings
            // on an existing install without touching the saved settings.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<DataSynchronizationPlugin>(_localizationService, _languageService);

            await base.UpdateAsync(currentVersion, targetVersion);
        }

        public override async Task UninstallAsync()
        {
            await _settingService.DeleteSettingAsync<DataSynchronizationSettings>();
            // Deletes locale resources by this lowercase name prefix, so every key that begins
            // with it is removed.
            await _localizationService.DeleteLocaleResourcesAsync("plugins.fendalia.plugin.widgets.datasynchronization");

            await base.UninstallAsync();
        }

        public override string GetConfigurationPageUrl()
        {
            // GetStoreLocation ends with a slash, which is why the admin route is appended
            // directly to it.
            return $"{_webHelper.GetStoreLocation()}Admin/DataSynchronization/Configure";
        }

        public bool HideInWidgetList => false;

        public Task<IList<string>> GetWidgetZonesAsync()
        {
            // Only the admin customer details block is requested, so the widget is shown only in
            // that zone.
            return Task.FromResult<IList<string>>(new List<string> { AdminWidgetZones.CustomerDetailsBlock });
        }

        public Type GetWidgetViewComponent(string widgetZone)
        {
            // Returns the same component whatever zone is passed in, and relies on
            // GetWidgetZonesAsync to limit where it appears.
            return typeof(PriceListViewComponent);
        }
    }
}
