/*
 * Feeds the base menu consumer this plugin's admin menu entry: its system name, a localized title,
 * the ShippingDeadline controller's Configure action, and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;
    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => ShippingDeadlineDefaults.PluginSystemName;
    /// <summary>
    /// The title is looked up under a fixed resource key each time it is read, waiting
    /// synchronously on the async lookup through Result.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Widgets.ShippingDeadline.Menu.Title").Result;
    protected override string? ConfigureController=> "ShippingDeadline";
    protected override string? ConfigureAction=> "Configure";
    protected override string IconClassName => "fas fa-search";
}
