/*
 * Handles the plugin's install, update and uninstall. Installing registers a platform schedule
 * task that points at ScheduledTaskTask and runs every 30 seconds, saves default settings and
 * loads the locale resources. Updating reloads the resources and recreates the schedule task if it
 * is missing. Uninstalling removes the settings, the resources and the schedule task. Each pass of
 * that schedule task is what checks and runs the SynchronizationTask rows.
 */
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Fendalia.Plugin.Misc.SynchroScheduledTask.Services;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask;

public class ScheduledTaskPlugin : BasePlugin, IMiscPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly IScheduleTaskService _scheduledTaskPluginTask;
    private readonly ILanguageService _languageService;

    public ScheduledTaskPlugin(
        ISettingService settingService,
        ILocalizationService localizationService,
        IWebHelper webHelper,
        IScheduleTaskService scheduledTaskPluginTask,
        ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _scheduledTaskPluginTask = scheduledTaskPluginTask;
        _languageService = languageService;
    }

    /// <summary>
    /// Install plugin
    /// </summary>
    public override async Task InstallAsync()
    {
        // Looking up by the type string keeps a reinstall from adding a second schedule task. The
        // string matches the full name of ScheduledTaskTask.
        var task = await _scheduledTaskPluginTask.GetTaskByTypeAsync(ScheduledTaskPluginDefaults.ScheduledTaskPluginServiceType);
        if (task == null)
        {
            // With StopOnError false, the platform does not disable the schedule task after a
            // failed pass. The 30-second interval means a row's time window shorter than 30
            // seconds can fall between two passes.
            task = new ScheduleTask
            {
                Name = ScheduledTaskPluginDefaults.ScheduledTaskPluginServiceName,
                Type = ScheduledTaskPluginDefaults.ScheduledTaskPluginServiceType,
                Enabled = true,
                Seconds = 30,
                StopOnError = false,
                LastEnabledUtc = DateTime.UtcNow
            };
            await _scheduledTaskPluginTask.InsertTaskAsync(task);
        }

        // Both settings start at midnight: hour 0, minute 0.
        var settings = new ScheduledTaskPluginSettings
        {
            ScheduledHour = 0,
            ScheduledMinute = 0
        };

        await _settingService.SaveSettingAsync(settings);
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ScheduledTaskPlugin>(_localizationService, _languageService);
        await base.InstallAsync();
    }

    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        // The URL must match the controller's route: the admin area, the ScheduledTaskPlugin
        // controller and the Configure action.
        return _webHelper.GetStoreLocation() + "Admin/ScheduledTaskPlugin/Configure";
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ScheduledTaskPlugin>(_localizationService, _languageService);

        // Same check and same schedule task values as in InstallAsync, so an installation that
        // lacks the schedule task gains one on update.
        var task = await _scheduledTaskPluginTask.GetTaskByTypeAsync(ScheduledTaskPluginDefaults.ScheduledTaskPluginServiceType);
        if (task == null)
        {
            task = new ScheduleTask
            {
                Name = ScheduledTaskPluginDefaults.ScheduledTaskPluginServiceName,
                Type = ScheduledTaskPluginDefaults.ScheduledTaskPluginServiceType,
                Enabled = true,
                Seconds = 30,
                StopOnError = false,
                LastEnabledUtc = DateTime.UtcNow
            };
            await _scheduledTaskPluginTask.InsertTaskAsync(task);
        }
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<ScheduledTaskPluginSettings>();
        // Deleting by prefix removes every resource whose key starts with
        // "Plugins.Misc.SynchroScheduledTask", including the menu title.
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.SynchroScheduledTask");

        var task = await _scheduledTaskPluginTask.GetTaskByTypeAsync(ScheduledTaskPluginDefaults.ScheduledTaskPluginServiceType);
        if (task != null)
        {
            // Removing the schedule task stops further passes over the SynchronizationTask rows.
            await _scheduledTaskPluginTask.DeleteTaskAsync(task);
        }

        await base.UninstallAsync();
    }

}
