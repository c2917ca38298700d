/*
 * Supplies the plugin's system name, localized title, configuration controller and action, and
 * icon class to the menu base class it derives from.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Payments.Comgate.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => ComgateDefaults.PluginSystemName;

    /// <summary>
    /// Blocks on the async lookup with .Result because the overridden member is a synchronous
    /// property, so each read runs the lookup again.
    /// </summary>
    protected override string PluginTitle => _localizationService
        .GetResourceAsync("Plugins.Payments.Comgate.Menu.Title").Result;

    protected override string ConfigureController => "Comgate";

    protected override string ConfigureAction => "Configure";

    protected override string IconClassName => "fas fa-credit-card";
}
