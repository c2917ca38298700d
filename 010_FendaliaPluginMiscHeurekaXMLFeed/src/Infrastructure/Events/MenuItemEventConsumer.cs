/*
 * Supplies the plugin's admin menu entry to the shared base menu consumer: its system name, a
 * localized title, the configuration controller and action, and a Font Awesome icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Plugins;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }
    
    protected override string PluginSystemName => HeurekaXMLFeedDefaults.PluginSystemName;

    /// <summary>
    /// The localized title is fetched each time the property is read, by blocking on the async
    /// lookup with Result.
    /// </summary>
    protected override string PluginTitle =>
        _localizationService.GetResourceAsync("Plugins.Misc.HeurekaXMLFeed.Menu.Title").Result;

    protected override string ConfigureController => "HeurekaXMLFeed";
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-file-export";
}
