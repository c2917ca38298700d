/*
 * Runs the plugin's lifecycle in nopCommerce. Install stores a SendGridSettings record and loads
 * locale resources. Update reloads those resources. Uninstall removes the settings and every
 * resource under the Plugins.Misc.SendGrid prefix. Each step runs before the matching base method,
 * and the class also gives the address of the admin configuration page.
 */
using System.Threading.Tasks;
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Misc.SendGrid.Infrastructure.Settings;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;

namespace Fendalia.Plugin.Misc.SendGrid.Infrastructure.PluginStartup;

public class SendGridPlugin : BasePlugin, IMiscPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly ILanguageService _languageService;

    public SendGridPlugin(ISettingService settingService,
        ILocalizationService localizationService,
        IWebHelper webHelper,
        ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _languageService = languageService;
    }

    public override async Task InstallAsync()
    {
        // Only ApiKey is set here, so the three flags are saved as false and TestEmail keeps its
        // default.
        var settings = new SendGridSettings
        {
            ApiKey = "",
        };
        await _settingService.SaveSettingAsync(settings);
        await LocalizationHelper.AddOrUpdateLocalizationAsync<SendGridPlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // The store location is appended to directly, with no separator. The resulting
        // Admin/SendGrid/Configure path routes to the Configure action of SendGridController.
        return $"{_webHelper.GetStoreLocation()}Admin/SendGrid/Configure";
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Running the localization helper again on update adds or refreshes the resource strings,
        // so new keys reach existing installs without a reinstall.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<SendGridPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<SendGridSettings>();
        // Deletion works by prefix, so every key that begins with Plugins.Misc.SendGrid is
        // removed, including the menu title and the field labels.
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.SendGrid");
        await base.UninstallAsync();
    }
}
