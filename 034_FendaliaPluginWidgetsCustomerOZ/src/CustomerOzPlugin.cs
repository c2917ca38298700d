/*
 * Registers the plugin with nopCommerce as a widget. Installation saves the default session key
 * name in CustomerOzSettings and loads localized strings, and updates reload those strings. The
 * widget methods place two view components in the public header: the HeaderSelectors zone gets the
 * return-to-original-account button, and the HeaderLinksBefore zone gets the header button for
 * customers with an extender record. The saved key name is what the controller, the return button
 * and the order processor read to find the original customer id in session.
 */
using Nop.Core.Domain.Customers;
using Nop.Services.Configuration;
using Nop.Services.Cms;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widgets.CustomerOZ.Components;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;

namespace Fendalia.Plugin.Widgets.CustomerOZ
{
    public class CustomerOZPlugin : BasePlugin, IWidgetPlugin
    {
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly ILanguageService _languageService;

        /// <summary>
        /// Returning false keeps the widget listed in the admin widget list.
        /// </summary>
        public bool HideInWidgetList => false;

        public CustomerOZPlugin(
            ISettingService settingService,
            ILocalizationService localizationService,
            ILanguageService languageService)
        {
            _settingService = settingService;
            _localizationService = localizationService;
            _languageService = languageService;
        }

        public override async Task InstallAsync()
        {
            // This is the default session key. If the setting is changed later, every reader looks
            // under the new key, so an in-progress switch stored under the old key is no longer
            // found.
            var settings = new CustomerOzSettings
            {
                OzCustomerIdKey = "OzCustomerID"
            };
            await _settingService.SaveSettingAsync(settings);

            // Localization resources are added before the base installation runs.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<CustomerOZPlugin>(_localizationService, _languageService);
            await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            // Re-applies the resources on every version update so the message keys the controller
            // reads are present.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<CustomerOZPlugin>(_localizationService, _languageService);
            await base.UpdateAsync(currentVersion, targetVersion);
        }

        public override async Task UninstallAsync()
        {
            await base.UninstallAsync();
        }

        /// <summary>
        /// Gets widget zones where this widget should be rendered
        /// </summary>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the widget zones
        /// </returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            return Task.FromResult<IList<string>>(new List<string>
            {
                PublicWidgetZones.HeaderSelectors,
                PublicWidgetZones.HeaderLinksBefore
            } as IList<string>);
        }

        /// <summary>
        /// Gets a type of a view component for displaying widget
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component type</returns>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            // Zones are matched by exact string. Any other zone returns null, meaning no component
            // is rendered there.
            if (widgetZone == PublicWidgetZones.HeaderSelectors)
                return typeof(ReturnToOzButtonViewComponent);
            else if (widgetZone == PublicWidgetZones.HeaderLinksBefore)
                return typeof(HeaderOZViewComponent);

            return null;
        }
    }
}
