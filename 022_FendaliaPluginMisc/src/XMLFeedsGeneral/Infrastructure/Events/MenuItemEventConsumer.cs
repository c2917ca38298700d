/*
 * Fills in the abstract values of BaseFendaliaMenuConsumer: system name, localized title,
 * controller, action and icon class. Together they point an admin menu entry at the
 * XMLFeedsGeneral Configure page.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }
    
    protected override string PluginSystemName => XMLFeedsDefaults.PluginSystemName;
    /// <summary>
    /// The title is looked up on each read, and the property blocks on the async lookup because it
    /// is synchronous.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.XMLFeedsGeneral.Menu.Title").Result;
    protected override string ConfigureController => "XMLFeedsGeneral";
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-file-export";
}
