/*
 * Supplies the base menu consumer with this plugin's system name, localized title, configure
 * controller and action, and icon, so the base class can build an admin menu entry that opens
 * XMLFeeds/Configure.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }
    
    protected override string PluginSystemName => XMLFeedsDefaults.PluginSystemName;
    /// <summary>
    /// Read synchronously: each access waits on the async resource lookup for the title.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.XMLFeeds.Menu.Title").Result;
    protected override string ConfigureController => "XMLFeeds";
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-file-export";
}
