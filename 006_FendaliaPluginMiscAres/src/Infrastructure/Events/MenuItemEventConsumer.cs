/*
 * Fills in the members the base menu consumer asks for: a localized title, an icon class, and a
 * target built from controller Ares and action Configure, which is AresController.Configure.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Fendalia.Plugin.Misc.Ares.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;
    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => AresDefaults.PluginSystemName;
    /// <summary>
    /// Waits synchronously on the localization task each time the title is read.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.Ares.Menu.Title").Result;
    protected override string ConfigureController => AresDefaults.AresAdminMenuItemSystemName;
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-address-card";

}
