/*
 * Installs, updates and uninstalls the import plugin. Install saves a new settings object and adds
 * or updates the plugin's locale resources. Update repeats only the resource step. Uninstall
 * deletes the settings and the locale resources under the Plugins.Misc.ImportShoptet prefix. Each
 * of these calls the base implementation as its last step. The configuration page URL is the store
 * location followed by the admin Configure route.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Misc.ImportShoptet.Infrastructure.Settings;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Misc.ImportShoptet.Infrastructure.PluginStartup;

public class ImportShoptetPlugin : BasePlugin, IMiscPlugin
{
    private readonly ISettingService _settingService;

    private readonly ILocalizationService _localizationService;

    private readonly IWebHelper _webHelper;

    private readonly ILanguageService _languageService;

    public ImportShoptetPlugin(ISettingService settingService,
        ILocalizationService localizationService,
        IWebHelper webHelper,
        IScheduleTaskService scheduleTaskService, ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _languageService = languageService;
    }

    public override async Task InstallAsync()
    {
        var settings = new ImportShoptetSettings();

        await _settingService.SaveSettingAsync(settings);

        // UpdateAsync repeats this same call, so resources are refreshed on every plugin update as
        // well as on install.
        await _localizationService.AddOrUpdateLocalizationAsync<ImportShoptetPlugin>(_languageService);

        await base.InstallAsync();
    }

    /// <summary>
    /// Update method
    /// </summary>
    /// <param name="currentVersion">Current plugin version</param>
    /// <param name="targetVersion">Target plugin version</param>
    public async override Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await _localizationService.AddOrUpdateLocalizationAsync<ImportShoptetPlugin>(_languageService);

        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<ImportShoptetSettings>();

        // Keys this plugin uses, such as Plugins.Misc.ImportShoptet.Import.Title, fall under this
        // prefix and are removed together.
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.ImportShoptet");

        await base.UninstallAsync();
    }

    /// <summary>
    /// Get plugin configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        // The suffix points to the Configure action of the ImportShoptet controller in the admin
        // area.
        return _webHelper.GetStoreLocation() + "Admin/ImportShoptet/Configure";
    }
}
