/*
 * Gives the inherited menu consumer this plugin's system name, localized title, the
 * ImportShoptet/Configure route and an icon class, which are the values it uses for the plugin's
 * admin menu entry.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.ImportShoptet.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(
        ILocalizationService localizationService
    )
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => ImportShoptetDefaults.PluginSystemName;
    /// <summary>
    /// Gets the title by blocking on the asynchronous resource lookup, so each read of this
    /// property runs a lookup.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.Title").Result;
    protected override string ConfigureController => "ImportShoptet";
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-search";
}
