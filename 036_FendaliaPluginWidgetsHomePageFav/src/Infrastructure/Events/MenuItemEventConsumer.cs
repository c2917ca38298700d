/*
 * Supplies the values for one plugin menu entry by overriding the abstract properties of
 * BaseFendaliaMenuConsumer: the plugin system name, a localized title, the controller and action
 * of the configuration page, and an icon class. It holds no state of its own beyond the
 * localization service, and the title is looked up again each time it is read.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Fendalia.Plugin.Widgets.HomePageFavorites.Presentation.Controllers;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;
using static Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure.HomePageFavoritesDefaults;

namespace Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    #region Fields


    private readonly ILocalizationService _localizationService;
    #endregion

    #region Ctor


    /// <summary>
    /// Ctor
    /// </summary>
    public MenuItemEventConsumer(
        ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    protected override string PluginSystemName => HomePageFavoritesDefaults.PluginSystemName;

    /// <summary>
    /// Waits synchronously on the async lookup, so the getter returns a plain string that the
    /// property contract requires.
    /// </summary>
    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Widgets.HomePageFavorites.Menu.Title").Result;

    /// <summary>
    /// Yields "HomePageFavorites", which matches HomePageFavoritesController without its
    /// "Controller" suffix, so together with Configure it points at that controller's action.
    /// </summary>
    protected override string ConfigureController => HomePageFavoritesDefaults.HPFAdminMenuItemSystemName;

    protected override string ConfigureAction => nameof(HomePageFavoritesController.Configure);

    protected override string IconClassName => "fa-regular fa-star";

    #endregion
}
