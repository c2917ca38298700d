/*
 * Plugin entry point that seeds and removes the synchronization plugin's data and tells the admin
 * UI where to render its widgets. Install loads localized strings, saves a settings record, and
 * ensures an "Address Type" attribute with Billing and Delivery values before handing over to the
 * base class. Update only refreshes the strings, and uninstall removes the settings and the
 * plugin's locale resources. The widget methods pair two admin zones with the view components that
 * draw the extra customer and store content.
 */
using Fendalia.Nop.Utils;
using Fendalia.Nop.Utils.Helpers;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.ViewComponents;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Presentation.ViewComponents;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.PluginStartup
{
    public class DataSynchronizationPlugin : BasePlugin, IWidgetPlugin
    {
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly ILanguageService _languageService;
        private readonly IRepository<AddressAttribute> _addressAttributeRepository;
        private readonly IWebHelper _webHelper;

        private readonly IRepository<AddressAttributeValue> _addressAttributeValueRepository;


        public DataSynchronizationPlugin(ISettingService settingService, 
            ILocalizationService localizationService, IRepository<AddressAttribute> addressAttributeRepository,
            IRepository<AddressAttributeValue> addressAttributeValueRepository,
            ILanguageService languageService, IWebHelper webHelper)
        {
            _settingService = settingService;
            _localizationService = localizationService;

            _webHelper = webHelper;

            _languageService = languageService;
            _addressAttributeRepository = addressAttributeRepository;
            _addressAttributeValueRepository = addressAttributeValueRepository;
        }

        public override async Task InstallAsync()
        {

            // Strings are loaded for the languages the language service knows, keyed by this
            // plugin type. Update repeats the same call so new or changed keys reach an already
            // installed plugin.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<DataSynchronizationPlugin>(_localizationService, _languageService);

            // Properties not set here keep their C# defaults, so every Synchronization*Enabled
            // flag starts false and the default payment, shipping and price list ids start null.
            var settings = new DataSynchronizationSettings
            {
                MS5ApiUrl = "",
                LowestPricePriority = false,
                OrderSyncDays = 10,
            };
            await _settingService.SaveSettingAsync(settings);


            // The attribute returned here is passed to the values call below, so the Billing and
            // Delivery values attach to whichever attribute this call yields.
            var addressTypeAttribute = await AddressAttributeHelper.EnsureAddressAttributeAsync(
                _addressAttributeRepository,
                "Address Type",
                global::Nop.Core.Domain.Catalog.AttributeControlType.DropdownList,
                isRequired: true,
                displayOrder: 1
            );

            await AddressAttributeHelper.EnsureAddressAttributeValuesExistsAsync(
                _addressAttributeValueRepository,
                addressTypeAttribute,
                ["Billing", "Delivery"]);


            await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            await LocalizationHelper.AddOrUpdateLocalizationAsync<DataSynchronizationPlugin>(_localizationService, _languageService);
            await base.UpdateAsync(currentVersion, targetVersion);
        }

        public override async Task UninstallAsync()
        {
            await _settingService.DeleteSettingAsync<DataSynchronizationSettings>();

            // Resources are removed by the lowercase key prefix that the plugin's strings share.
            await _localizationService.DeleteLocaleResourcesAsync("plugins.fendalia.plugin.widgets.datasynchronization");

            await base.UninstallAsync();
        }
        public override string GetConfigurationPageUrl()
        {
            // The store location is concatenated directly with the admin path, so it must end with
            // a slash for the URL to be well formed.
            return $"{_webHelper.GetStoreLocation()}Admin/DataSynchronization/Configure";
        }
        public bool HideInWidgetList => false;

        public Task<IList<string>> GetWidgetZonesAsync()
        {
            return Task.FromResult<IList<string>>([
                AdminWidgetZones.CustomerDetailsBlock,
                AdminWidgetZones.StoreDetailsBottom
            ]);
        }

        public Type GetWidgetViewComponent(string widgetZone)
        {
            if (widgetZone == AdminWidgetZones.CustomerDetailsBlock)
            {
                return typeof(PriceListViewComponent);
            }
            if (widgetZone == AdminWidgetZones.StoreDetailsBottom)
            {
                return typeof(StoreExtenderViewComponent);
            }
            // Any zone other than the two returned by GetWidgetZonesAsync yields null, meaning no
            // component is rendered for that zone.
            return null;
        }
    }
}
