/*
 * Supplies the menu base class with this plugin's system name, a localized title, the controller
 * and action of its configuration page, and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Events
{
    public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
    {
        private readonly ILocalizationService _localizationService;

        public MenuItemEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        protected override string PluginSystemName => ZboziCzXMLFeedDefaults.PluginSystemName;
        /// <summary>
        /// Each read looks up the title resource again and blocks on .Result until the async lookup
        /// returns.
        /// </summary>
        protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.ZboziCzXMLFeed.Menu.Title").Result;
        /// <summary>
        /// Together with ConfigureAction this names the configuration route,
        /// ZboziCzXMLFeed/Configure.
        /// </summary>
        protected override string ConfigureController => "ZboziCzXMLFeed";
        protected override string ConfigureAction => "Configure";
        protected override string IconClassName => "fas fa-box-open";
    }
}
