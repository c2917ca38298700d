/*
 * Gives the shared menu consumer this plugin's entry: its system name, a localized title, a
 * Configure action on the DataSynchronization controller, and a cart icon.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Events
{
    public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
    {
        private readonly ILocalizationService _localizationService;

        public MenuItemEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        protected override string PluginSystemName => DataSynchronizationDefaults.PluginSystemName;
        /// <summary>
        /// Blocks on the asynchronous resource lookup with .Result, so each read of this property
        /// waits for the lookup to finish.
        /// </summary>
        protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.DataSynchronization.Orders.Menu.Title").Result;
        protected override string ConfigureController => "DataSynchronization";
        protected override string ConfigureAction => "Configure";
        protected override string IconClassName => "fas fa-shopping-cart"; // Ikona za košaricu
    }
}
