/*
 * Connects the plugin to the nopCommerce plugin lifecycle. Installing saves default feed settings
 * and then adds the localization resources. Updating refreshes only the resources, and
 * uninstalling hands straight to the base class. The configuration link leads to the admin page of
 * the XMLFeedsGeneral controller.
 */
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure.Settings;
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
        // Defaults written on install: the feed is enabled at the address "feeds/products".
        // FeedLanguage and FeedCurrency stay null until they are configured.
        var setX = new XMLFeedsSettings
        {
            FeedAddress = "feeds/products",
            EnableFeed = true
        };
        await _settingService.SaveSettingAsync(setX);

        
        // The plugin type is the generic argument, so the helper knows whose resources to add or
        // update.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<XMLFeedsPlugin>(_localizationService, _languageService);
        
        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Only the resources are refreshed on update, so settings saved at install or edited later
        // are kept.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<XMLFeedsPlugin>(_localizationService, _languageService);

        await base.UpdateAsync(currentVersion, targetVersion);
    }
    
    public override async Task UninstallAsync()
    {
        await base.UninstallAsync();
    }

    /// <summary>
    /// The store location already ends in a slash, so the admin path is appended without a
    /// separator.
    /// </summary>
    public override string GetConfigurationPageUrl() =>
        _webHelper.GetStoreLocation() + "Admin/XMLFeedsGeneral/Configure";
}
