/*
 * Plugin entry point. On install it saves default settings, adds or updates localization resources
 * and registers the feed scheduled task. On update it repeats the localization and task steps. As
 * a widget plugin it lists two public and two admin widget zones and maps each zone to the view
 * component that renders it. It also builds the admin configuration URL.
 */
using Fendalia.Nop.Utils;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;
using Nop.Services.Cms;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.ViewComponents;
using Nop.Services.Configuration;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure.PluginStartup;

public class HeurekaXMLFeedPlugin : BasePlugin, IWidgetPlugin
{
    private readonly IWebHelper _webHelper;
    private readonly ILocalizationService _localizationService;
    private readonly IScheduleTaskService _heurekaScheduledTask;
    private readonly ILanguageService _languageService;
    private readonly ISettingService _settingService;

    public bool HideInWidgetList => false;

    public HeurekaXMLFeedPlugin(IWebHelper webHelper, ILocalizationService localizationService,
        IScheduleTaskService heurekaScheduledTask, ILanguageService languageService,
        ISettingService settingService)
    {
        _webHelper = webHelper;
        _localizationService = localizationService;
        _heurekaScheduledTask = heurekaScheduledTask;
        _languageService = languageService;
        _settingService = settingService;
    }

    public override async Task InstallAsync()
    {
        // The defaults are an enabled feed served at the endpoint name "products/all".
        var settings = new HeurekaXMLFeedSettings
        {
            FeedEndpointName = "products/all",
            EnableFeed = true
        };
        await _settingService.SaveSettingAsync(settings);
        await LocalizationHelper.AddOrUpdateLocalizationAsync<HeurekaXMLFeedPlugin>(_localizationService,_languageService);

        // Awaited so install finishes only after the task row is written, and its errors are
        // passed back to this method.
        await RegisterScheduledTasks();
        // The base install runs last, after settings, resources and the task row exist.
        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<HeurekaXMLFeedPlugin>(_localizationService, _languageService);
        // Registration is re-run on every update, which is harmless because RegisterScheduledTasks
        // inserts only when no task of that type exists.
        await RegisterScheduledTasks();
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await base.UninstallAsync();
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        return Task.FromResult<IList<string>>(new List<string>
        {
            PublicWidgetZones.ProductDetailsAfterBreadcrumb,
            PublicWidgetZones.CheckoutCompletedBottom,
            AdminWidgetZones.ProductDetailsBlock,
            AdminWidgetZones.CategoryDetailsBlock,
        });
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // Both public zones render the same conversion component. The admin product and category
        // blocks each get their own component, and any other zone returns null.
        if (widgetZone == PublicWidgetZones.ProductDetailsAfterBreadcrumb)
            return typeof(HeurekaConversionViewComponent);
        
        if (widgetZone == PublicWidgetZones.CheckoutCompletedBottom)
            return typeof(HeurekaConversionViewComponent);

        if (widgetZone == AdminWidgetZones.ProductDetailsBlock)
            return typeof(HeurekaCategoryAdminViewComponent);
        
        if (widgetZone == AdminWidgetZones.CategoryDetailsBlock)
            return typeof(HeurekaCategoryOnCategoryAdminViewComponent);

        return null;
    }
    
    public override string GetConfigurationPageUrl()
    {
        return $"{_webHelper.GetStoreLocation()}Admin/HeurekaXMLFeed/Configure";
    }

    public async Task RegisterScheduledTasks()
    {
        // The lookup by type string keeps a single task row. A task that already exists keeps its
        // stored interval and enabled state.
        if (await _heurekaScheduledTask.GetTaskByTypeAsync(HeurekaXMLFeedDefaults.HeurekaXMLFeedServiceType) == null)
        {
            // The new task runs every 30 seconds, and with StopOnError false it stays enabled
            // after a failing run.
            await _heurekaScheduledTask.InsertTaskAsync(new ScheduleTask
            {
                Name = HeurekaXMLFeedDefaults.HeurekaXMLFeedServiceName,
                Type = HeurekaXMLFeedDefaults.HeurekaXMLFeedServiceType,
                Enabled = true,
                Seconds = 30,
                StopOnError = false,
                LastEnabledUtc = DateTime.UtcNow
            });
        }
    }
}
