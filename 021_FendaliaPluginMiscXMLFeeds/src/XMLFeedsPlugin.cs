/*
 * Registers the XML feed plugin with the platform. Installing saves enabled feed settings at
 * address "feeds/products" and loads locale resources. Updating refreshes those resources, and
 * configuration is served under Admin/XMLFeeds/Configure.
 */
using System.Threading.Tasks;
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Misc.XMLFeeds;

public class XMLFeedsPlugin : BasePlugin, IMiscPlugin
{
    private readonly IWebHelper _webHelper;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly ISettingService _settingService;

    public XMLFeedsPlugin(
        IWebHelper webHelper,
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
        var settings = new XMLFeedsSettings()
        {
            FeedAddress = "feeds/products",
            EnableFeed = true
        };
        await _settingService.SaveSettingAsync(settings);
        
        //locales
        await LocalizationHelper.AddOrUpdateLocalizationAsync<XMLFeedsPlugin>(_localizationService, _languageService);

        // The base install runs only after the settings and locale resources exist.
        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Locales
        await LocalizationHelper.AddOrUpdateLocalizationAsync<XMLFeedsPlugin>(_localizationService, _languageService);

        // Call base
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    /// <summary>
    /// Only delegates to the base implementation; the settings and locale resources created at
    /// install are left in place.
    /// </summary>
    public override async Task UninstallAsync()
    {
        await base.UninstallAsync();
    }
    
    public override string GetConfigurationPageUrl()
    {
        // The store location is concatenated as returned, so the path joins correctly only when it
        // ends with a slash.
        return _webHelper.GetStoreLocation() + "Admin/XMLFeeds/Configure";
    }
}
