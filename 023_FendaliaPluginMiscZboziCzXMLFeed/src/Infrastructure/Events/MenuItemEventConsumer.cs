/*
 * Supplies the plugin's admin menu entry details to the shared menu consumer base: the system
 * name, a localized title, the Configure action of the ZboziCzXMLFeed controller and an icon
 * class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }
        protected override string PluginSystemName => ZboziCzXMLFeedDefaults
            .PluginSystemName;

        /// <summary>
        /// Blocks on the async resource lookup each time the title is read.
        /// </summary>
        protected override string PluginTitle => _localizationService
            .GetResourceAsync("Plugins.Misc.ZboziCzXMLFeed.Menu.Title")
            .Result;

        protected override string ConfigureController => "ZboziCzXMLFeed";

        protected override string ConfigureAction => "Configure";

        protected override string IconClassName => "fas fa-box-open";
}
