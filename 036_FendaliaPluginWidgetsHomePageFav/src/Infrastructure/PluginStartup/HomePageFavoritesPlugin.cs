using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure.HomePageFavoritesDefaults;
using Nop.Web.Framework.Infrastructure;
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widgets.HomePageFavorites.Presentation.ViewComponents;

namespace Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure.PluginStartup;

/// <summary>
/// Class representing HomePageFavoritesPlugin
/// </summary>
public class HomePageFavoritesPlugin : BasePlugin, IWidgetPlugin
{
    #region Fields

    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;
    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => false;

    #endregion

    public HomePageFavoritesPlugin(
        ILocalizationService localizationService,
        ILanguageService languageService,
        IWebHelper webHelper)
    {
        _localizationService = localizationService;
        _languageService = languageService;
        _webHelper = webHelper;
    }

    /// <summary>
    /// Localized resources are added before base install runs.
    /// </summary>
    public override async Task InstallAsync()
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<HomePageFavoritesPlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Resources are refreshed on every update so new or changed strings reach existing
        // installs.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<HomePageFavoritesPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await base.UninstallAsync();
    }


    /// <summary>
    /// Gets widget zones where this widget should be rendered
    /// </summary>
    /// <returns>Widget zones</returns>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // The widget is rendered only in the home page zone before categories.
        return Task.FromResult<IList<string>>(new List<string> { PublicWidgetZones.HomepageBeforeCategories });
    }

    /// <summary>
    /// Gets a type of a view component for displaying plugin in public store
    /// </summary>
    /// <returns>View component type for the widget</returns>
    public System.Type GetWidgetViewComponent(string widgetZone)
    {
        // The same component is used for every zone, so the zone argument is ignored.
        return typeof(HomePageFavoritesViewComponent);
    }


    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        // Route matches the admin controller's Configure action.
        return $"{_webHelper.GetStoreLocation()}Admin/HomePageFavorites/Configure";
    }

   

}
