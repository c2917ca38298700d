/*
 * Supplies the plugin's admin menu entry to a shared base consumer: the system name and controller
 * come from InfraCoreDefaults, plus a localized title, the Configure action and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Fendalia.Plugin.Widget.InfraCore.Infrastructure;
using Nop.Services.Localization;
namespace Fendalia.Plugin.Misc.InfraCore.Infrastructure.Events;

/// <summary>
/// Represents the event consumer for the plugin's menu item
/// </summary>
public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;
    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => InfraCoreDefaults.PluginSystemName;
    /// <summary>
    /// The title is looked up from the locale resources each time this property is read, and the
    /// code blocks on the async lookup with Result.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.InfraCore.Menu.Title").Result;
    protected override string ConfigureController => InfraCoreDefaults.InfraCoreAdminMenuItemSystemName;
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fa-solid fa-store";
}
