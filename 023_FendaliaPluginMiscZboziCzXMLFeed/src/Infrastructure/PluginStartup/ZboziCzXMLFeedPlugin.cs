using Fendalia.Nop.Utils;
using Fendalia.Nop.Utils.Extensions;
using Fendalia.Nop.Utils.Helpers;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.ViewComponents;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.PluginStartup;

/// <summary>
/// The plugin entry point, which also acts as a widget plugin for both public and admin zones.
/// </summary>
public class ZboziCzXMLFeedPlugin : BasePlugin, IWidgetPlugin
{
    #region Fields

    private readonly IWebHelper _webHelper;
    private readonly ILocalizationService _localizationService;
    private readonly IScheduleTaskService _zboziCzScheduledTask;
    private readonly ILanguageService _languageService;
    private readonly ISettingService _settingService;

    #endregion

    #region Ctor

    public ZboziCzXMLFeedPlugin(IWebHelper webHelper,
        ILocalizationService localizationService,
        IScheduleTaskService zboziCzScheduledTask,
        ILanguageService languageService,
        ISettingService settingService)
    {
        _webHelper = webHelper;
        _localizationService = localizationService;
        _zboziCzScheduledTask=zboziCzScheduledTask;
        _languageService = languageService;
        _settingService = settingService;
    }

    #endregion

    #region IWidgetPlugin
    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => false;
    #endregion


    #region Methods

    /// <summary>
    /// Install plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task InstallAsync()
    {
        // Only these two values are seeded; everything else keeps its type default.
        var settings = new ZboziCzXMLFeedSettings
        {
            FeedEndpointName = "products/all",
            EnableFeed = true
        };
        await _settingService.SaveSettingAsync(settings);

        // Shared helper that adds or updates resources, so calling it again on Update is intended.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ZboziCzXMLFeedPlugin>(_localizationService, _languageService);

        // The task is inserted only if one with the same type is absent, so repeated calls from
        // UpdateAsync create no duplicates.
        await RegisterScheduledTasks();
        await base.InstallAsync();
    }
    
    /// <summary>
    /// Update plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ZboziCzXMLFeedPlugin>(_localizationService, _languageService);
        await RegisterScheduledTasks();
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    /// <summary>
    /// Uninstall plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UninstallAsync()
    {
        // Removes the task by type string, so the type constant must still match the one used when
        // the task was registered.
        await ScheduledTaskHelper.RemoveScheduledTaskAsync(_zboziCzScheduledTask, ZboziCzXMLFeedDefaults.ZboziCzXMLFeedServiceType);
        await base.UninstallAsync();
    }

    /// <summary>
    /// Gets widget zones where this component should be rendered
    /// </summary>
    /// <returns>Result</returns>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // Every zone listed here must have a branch in GetWidgetViewComponent, or that zone gets
        // null.
        return Task.FromResult<IList<string>>(new List<string>
        {
            PublicWidgetZones.CheckoutCompletedTop,
            PublicWidgetZones.Footer,
            AdminWidgetZones.ProductDetailsBlock,
            AdminWidgetZones.CategoryDetailsBlock
        });
    }

    /// <summary>
    /// Gets a type of a view component for displaying plugin in public store ("Configuration" component, for example)
    /// </summary>
    /// <param name="widgetZone">Name of the widget zone</param>
    /// <returns>View component type</returns>
    public Type GetWidgetViewComponent(string widgetZone)
    {
        // Conversion tracking is rendered at the top of the completed-checkout page.
        if (widgetZone == PublicWidgetZones.CheckoutCompletedTop)
        {
            return typeof(ZboziCzConversionViewComponent);
        }
        
        if (widgetZone == PublicWidgetZones.Footer)
        {
            return typeof(ZboziRetargetingViewComponent);
        }

        // The admin product and category edit pages host the category pickers, whose posted values
        // the update consumers save.
        if (widgetZone == AdminWidgetZones.ProductDetailsBlock)
        {
            return typeof(ZboziCzCategoryAdminViewComponent);
        }
        if (widgetZone == AdminWidgetZones.CategoryDetailsBlock)
        {
            return typeof(ZboziCzCategoryAdminCategoryViewComponent);
        }

        // Any zone not listed above renders nothing from this plugin.
        return null;
    }

    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        // The store location already ends with a slash, so "Admin/..." is appended without one.
        return $"{_webHelper.GetStoreLocation()}Admin/ZboziCzXMLFeed/Configure";
    }

    /// <summary>
    /// Register scheduled tasks
    /// </summary>
    public async Task RegisterScheduledTasks()
    {
            // Looks the task up by type to keep registration idempotent.
            var scheduledTask = await _zboziCzScheduledTask.GetTaskByTypeAsync
                (ZboziCzXMLFeedDefaults.ZboziCzXMLFeedServiceType);
            
            if (scheduledTask == null)
            {
                // Runs every 30 seconds; StopOnError false keeps the task scheduled after a failed
                // run.
                await _zboziCzScheduledTask.InsertTaskAsync(new ScheduleTask
                {
                    Name = ZboziCzXMLFeedDefaults.ZboziCzXMLFeedServiceName,
                    Type = ZboziCzXMLFeedDefaults.ZboziCzXMLFeedServiceType,
                    Enabled = true,
                    Seconds = 30,
                    StopOnError = false,
                    LastEnabledUtc =DateTime.UtcNow,
                });
            }
    }
    #endregion
}
