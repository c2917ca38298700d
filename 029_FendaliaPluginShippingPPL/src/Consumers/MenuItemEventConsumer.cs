/*
 * Adds an admin menu entry for the shipping plugin by giving the base menu consumer its system
 * name, a localized title, the controller and action that open the configuration page, and an icon
 * class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Shipping.PPL.Consumers
{
    public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
    {
        private readonly ILocalizationService _localizationService;

        public MenuItemEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        protected override string PluginSystemName => PPLDefaults.PluginSystemName;
        /// <summary>
        /// Blocks on the async resource lookup, so the title is looked up again each time this
        /// property is read.
        /// </summary>
        protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Shipping.PPL.Menu.Title").Result;
        protected override string ConfigureController => PPLDefaults.PPLAdminMenuItemSystemName;
        protected override string ConfigureAction => "Configure";
        protected override string IconClassName => "fas fa-truck-moving";
    }
}
