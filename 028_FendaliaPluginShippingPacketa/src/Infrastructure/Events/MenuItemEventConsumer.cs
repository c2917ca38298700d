/*
 * Supplies the Packeta values for the admin menu entry that BaseFendaliaMenuConsumer builds: the
 * plugin system name, a localized title, the controller and action that open the configuration
 * page, and an icon class.
 */
using Nop.Services.Events;
using Nop.Services.Localization;
using Fendalia.Nop.MenuTemplate.Templates;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => PacketaDefaults.PluginSystemName;

    /// <summary>
    /// The title is looked up again every time the property is read, and the call blocks until the
    /// localization lookup finishes.
    /// </summary>
    protected override string PluginTitle =>
        _localizationService.GetResourceAsync("Plugins.Shipping.Packeta.Menu.Title").Result;

    protected override string ConfigureController => PacketaDefaults.PacketaAdminMenuItemSystemName;
    protected override string ConfigureAction => "Configure";

    protected override string IconClassName => "fas fa-box";
}
