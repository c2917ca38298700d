/*
 * Defines the plugin's lifecycle. Install saves a default, empty settings object and then adds or
 * updates the plugin's locale resources through the shared helper. Update refreshes those
 * resources before the base update runs. Uninstall deletes the settings and every locale resource
 * under the Plugins.Misc.ImportShoptet prefix. The configuration URL points at the admin Configure
 * action of the import controller.
 */
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Fendalia.Nop.Utils;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Misc.ImportShoptet;

/// <summary>
/// Represents the ImportShoptet plugin
/// </summary>
public class ImportShoptetPlugin : BasePlugin, IMiscPlugin
{
    #region Fields

    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly ILanguageService _languageService;

    #endregion

    #region Ctor

    public ImportShoptetPlugin(ISettingService settingService,
        ILocalizationService localizationService,
        IWebHelper webHelper,
        IScheduleTaskService scheduleTaskService,
        ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _languageService = languageService;
    }

    #endregion


    #region Methods

    /// <summary>
    /// Install the plugin
    /// </summary>
    public override async Task InstallAsync()
    {
        //settings
        var settings = new ImportShoptetSettings
        {
        };
        // Settings are stored before the locale resources are added, and both happen before the
        // base install runs.
        await _settingService.SaveSettingAsync(settings);
        // The helper is given the plugin type together with the localization and language
        // services.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ImportShoptetPlugin>(
            _localizationService, 
            _languageService);


        await base.InstallAsync();
    }
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {


        // Re-running the helper on every version update keeps the resources in line with the
        // deployed plugin.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ImportShoptetPlugin>(_localizationService, _languageService);

        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        //settings
        await _settingService.DeleteSettingAsync<ImportShoptetSettings>();

        //locales
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.ImportShoptet");

        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // The store location is followed by the admin route of the controller's Configure action.
        return _webHelper.GetStoreLocation() + "Admin/ImportShoptet/Configure";
    }
    #endregion

}
