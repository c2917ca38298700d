/*
 * Hooks the shipping-deadline widget into the platform's plugin lifecycle. Install saves a default
 * settings object and adds the localization resources, update adds or refreshes those resources
 * again, and uninstall deletes the settings and every resource under the plugin's key prefix. The
 * widget appears only in the product-details top zone, where DeadlineBannerViewComponent renders
 * it. The admin configuration page is reached through the ShippingDeadline controller's Configure
 * action.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.ViewComponents;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure.PluginStartup;

public class ShippingDeadlinePlugin : BasePlugin , IWidgetPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly IScheduleTaskService _pluginTemplateTask;
    private readonly ILanguageService _languageService;

    #region Ctor

    public ShippingDeadlinePlugin(
        ISettingService settingService,
        ILocalizationService localizationService,
        IWebHelper webHelper,
        IScheduleTaskService pluginTemplateTask, ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _pluginTemplateTask = pluginTemplateTask;
        _languageService = languageService;
    }
    #endregion

    #region Method

    /// <summary>
    /// Install plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task InstallAsync()
    {
        // No properties are set here, so DefaultDeadline is saved as DateTime.MinValue, the
        // default for DateTime.
        var settings = new ShippingDeadlineSettings()
        {
        };

        await _settingService.SaveSettingAsync(settings);
        
        // add Localization
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ShippingDeadlinePlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }

    /// <summary>
    /// Update plugin
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // add Localization
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ShippingDeadlinePlugin>(_localizationService, _languageService);

        // Localization runs through the same add-or-update helper as install before the base
        // update, so resource keys added between versions exist after an upgrade without
        // reinstalling.
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    /// <summary>
    /// Uninstall plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UninstallAsync()
    {
        //settings
        await _settingService.DeleteSettingAsync<ShippingDeadlineSettings>();

        //locales
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Widgets.ShippingDeadline");
        
        // By this point the settings are removed, along with every locale resource whose key
        // starts with the plugin prefix, which includes the menu title key.
        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // The store location already ends with a slash, so the admin path is appended directly,
        // and it has to match the controller's name and its Configure action.
        return $"{_webHelper.GetStoreLocation()}Admin/ShippingDeadline/Configure";
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // Only one zone is returned, so the component choice below never has to tell zones apart.
        return Task.FromResult<IList<string>>(new List<string>
        {
            PublicWidgetZones.ProductDetailsTop
        });
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // The zone argument is ignored, so any zone added to the list above would show this same
        // banner component.
        return typeof(DeadlineBannerViewComponent);
    }

    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => false;
    #endregion
}
