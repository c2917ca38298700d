/*
 * Supplies the base menu consumer with this plugin's system name, localized title, configuration
 * controller and action, and icon class, all read through overridden properties.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }
    
    protected override string PluginSystemName => HeurekaXMLFeedDefaults.PluginSystemName;
    /// <summary>
    /// Blocks on the async localization lookup, so the resource is fetched again each time the
    /// title is read.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.HeurekaXMLFeed.Menu.Title").Result;
    protected override string ConfigureController => "HeurekaXMLFeed";
    protected override string ConfigureAction => "Configure";

    protected override string IconClassName => "fas fa-file-export";
}
