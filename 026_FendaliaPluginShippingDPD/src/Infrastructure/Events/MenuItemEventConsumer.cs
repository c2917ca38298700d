/*
 * Fills in the plugin's entry in the shared admin menu, pointing it at the Configure action of the
 * controller named in the plugin defaults.
 */
using Nop.Services.Localization;
using Fendalia.Nop.MenuTemplate.Templates;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Events;

/// <summary>
/// Represents menu item event consumer
/// </summary>
public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(
        ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => DPDDefaults.PluginSystemName;
    /// <summary>
    /// Each read blocks on the async lookup and, unlike the shipments menu, has no fallback title.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Shipping.DPD.Menu.Title").Result;
    protected override string ConfigureController => DPDDefaults.DPDAdminMenuItemSystemName;
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-shipping-fast";
}
