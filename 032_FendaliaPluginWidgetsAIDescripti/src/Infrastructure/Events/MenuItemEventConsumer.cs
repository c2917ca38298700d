/*
 * Supplies the base menu consumer with this plugin's admin menu entry: its system name, a
 * localized title, the controller and action of the configuration page, and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => AIDescriptionGeneratorDefaults.PluginSystemName;

    /// <summary>
    /// The base class asks for a synchronous string, so the async resource lookup is blocked on
    /// with Result.
    /// </summary>
    protected override string PluginTitle =>
        _localizationService.GetResourceAsync("Plugins.Widgets.AIDescriptionGenerator.Menu.Title").Result;

    protected override string ConfigureController => "AIDescriptionGenerator";
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-robot"; // Ikona robota
}
