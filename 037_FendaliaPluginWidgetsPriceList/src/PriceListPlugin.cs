using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Nop.Utils;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;

namespace Fendalia.Plugin.Widgets.PriceList;

public class PriceListPlugin : BasePlugin, IWidgetPlugin
{
    private readonly ILocalizationService _localizationService;
    private readonly ISettingService _settingService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;


    public PriceListPlugin(ILocalizationService localizationService,
        IWebHelper webHelper,
        ISettingService settingService, ILanguageService languageService)
    {
        _localizationService = localizationService;
        _settingService = settingService;
        _webHelper = webHelper;
        _languageService = languageService;
    }

    /// <summary>
    /// Localization resources are written before the settings so both exist before the base install
    /// marks the plugin installed.
    /// </summary>
    public override async Task InstallAsync()
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<PriceListPlugin>(_localizationService, _languageService);
        // Stores the settings row with LowestPricePriority off as the starting value.
        await _settingService.SaveSettingAsync(new PriceListPluginSettings
        {
            LowestPricePriority = false
        });

        await base.InstallAsync();
    }

    /// <summary>
    /// Re-runs add-or-update so resources added in newer builds reach existing installs.
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<PriceListPlugin>(_localizationService, _languageService);

        await base.UpdateAsync(currentVersion, targetVersion);
    }

    /// <summary>
    /// Removes resources under PriceListSystemName and the settings before the base uninstall runs.
    /// </summary>
    public override async Task UninstallAsync()
    {
        await LocalizationHelper.DeleteLocalizationAsync(_localizationService,
            PriceListDefaults.PriceListSystemName);

        await _settingService.DeleteSettingAsync<PriceListPluginSettings>();
        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        return _webHelper.GetStoreLocation() + "Admin/PriceList/Configure";
    }


    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => false;

    /// <summary>
    /// Gets widget zones where this widget should be rendered
    /// </summary>
    /// <returns>Widget zones</returns>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // Only the admin customer details block, so the widget never renders on the public store.
        return Task.FromResult<IList<string>>(new List<string>
            { Nop.Web.Framework.Infrastructure.AdminWidgetZones.CustomerDetailsBlock });
    }

    /// <summary>
    /// Gets a name of a view component for displaying widget
    /// </summary>
    /// <param name="widgetZone">Name of the widget zone</param>
    /// <returns>View component name</returns>
    public Type GetWidgetViewComponent(string widgetZone)
    {
        // The same component serves every zone, because only one zone is registered.
        return typeof(ViewComponents.PriceListViewComponent);
    }
}
