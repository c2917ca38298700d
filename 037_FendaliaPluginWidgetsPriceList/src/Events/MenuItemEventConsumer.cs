/*
 * Supplies this plugin's menu entry to a shared menu base class: its system name, a localized
 * title, an icon class and two child items, both routed to the PriceList controller. Localized
 * strings are read by blocking on the async resource lookup.
 */
using System.Collections.Generic;

using Fendalia.Nop.MenuTemplate.Templates;

using Nop.Services.Events;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Widgets.PriceList.Events
{
    public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
    {
        private readonly ILocalizationService _localizationService;

        public MenuItemEventConsumer(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        protected override string PluginSystemName => PriceListDefaults.PluginSystemName;
        /// <summary>
        /// Each read of this property blocks on the async lookup through Result and fetches the
        /// string again.
        /// </summary>
        protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Widgets.PriceList.Menu.Title").Result;
        protected override string IconClassName => "fas fa-tags";

        /// <summary>
        /// An iterator: the child titles are looked up only when the sequence is enumerated, and
        /// again on every enumeration.
        /// </summary>
        protected override IEnumerable<ChildMenuItemDefinition> GetChildMenuItems()
        {
            yield return new ChildMenuItemDefinition
            {
                SystemName = "PriceLists.Index",
                Title = _localizationService.GetResourceAsync("Plugins.Widgets.PriceList.Menu.PriceLists").Result,
                Controller = "PriceList",
                Action = "PriceListIndex"
            };

            yield return new ChildMenuItemDefinition
            {
                SystemName = "PriceLevels.PriceLevelIndex",
                Title = _localizationService.GetResourceAsync("Plugins.Widgets.PriceList.Menu.PriceLevels").Result,
                Controller = "PriceList",
                Action = "PriceLevelIndex"
            };
        }
    }
}
