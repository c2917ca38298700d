/*
 * Hooks the feeds plugin into the nopCommerce install, update and uninstall steps. Install saves
 * enabled default settings before adding the localization resources, update only refreshes the
 * resources, and uninstall leaves everything to the base class. The admin configuration link is
 * built from the current store location.
 */
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure.Settings;
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure.PluginStartup;

/// <summary>
/// Registered as a misc plugin, so it has no payment, shipping or widget role. It only adds
/// settings, resources and a configuration page.
/// </summary>
public class XMLFeedsPlugin : BasePlugin, IMiscPlugin
{
    private readonly IWebHelper _webHelper;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly ISettingService _settingService;
  
    public XMLFeedsPlugin(IWebHelper webHelper, 
        ILocalizationService localizationService,
        IScheduleTaskService heurekaScheduledTask,
        ILanguageService languageService,
        ISettingService settingService)
    {
        _webHelper = webHelper;
        _localizationService = localizationService;
        _languageService = languageService;
        _settingService = settingService;
    }

    public override async Task InstallAsync()
    {
        // Install defaults: the feed is enabled at "feeds/products", and the language and currency
        // settings are left null.
        var setX = new XMLFeedsSettings
        {
            FeedAddress = "feeds/products",
            EnableFeed = true
        };
        await _settingService.SaveSettingAsync(setX);

        
        // Resources are added after the settings are saved and before base installation. Passing
        // the plugin type tells the helper whose resources to load.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<XMLFeedsPlugin>(_localizationService, _languageService);
        
        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Re-running the helper on a version change picks up new or changed resource strings
        // without touching saved settings.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<XMLFeedsPlugin>(_localizationService, _languageService);

        await base.UpdateAsync(currentVersion, targetVersion);
    }
    
    /// <summary>
    /// No cleanup here: settings and resources added at install are not removed by this override.
    /// </summary>
    public override async Task UninstallAsync()
    {
        await base.UninstallAsync();
    }

    /// <summary>
    /// Points to the XMLFeedsGeneral admin controller's Configure action.
    /// </summary>
    public override string GetConfigurationPageUrl() =>
        _webHelper.GetStoreLocation() + "Admin/XMLFeedsGeneral/Configure";
}
