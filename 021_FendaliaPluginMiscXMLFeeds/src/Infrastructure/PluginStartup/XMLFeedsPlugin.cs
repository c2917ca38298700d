/*
 * Hooks the XML feed plugin into nopCommerce's plugin lifecycle. Installing saves a default
 * XMLFeedsSettings, with the feed enabled and the address "feeds/products", then adds localization
 * resources and runs the base install. Updates call the same localization helper before the base
 * update. The admin link points at the Configure action of XMLFeedsController.
 */
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.Settings;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.PluginStartup;

public class XMLFeedsPlugin : BasePlugin, IMiscPlugin
{
    #region Ctor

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

    #endregion

    public override async Task InstallAsync()
    {
        // FeedLanguage and FeedCurrency stay null, so the admin page marks no language or currency
        // as selected until one is saved.
        var settings = new XMLFeedsSettings
        {
            FeedAddress = "feeds/products",
            EnableFeed = true
        };

        await _settingService.SaveSettingAsync(settings);
        await LocalizationHelper.AddOrUpdateLocalizationAsync<XMLFeedsPlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<XMLFeedsPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // GetStoreLocation's value is joined without a separator, so it must end with a slash. The
        // path matches the Admin-area XMLFeedsController.Configure action.
        return $"{_webHelper.GetStoreLocation()}Admin/XMLFeeds/Configure";
    }
}
