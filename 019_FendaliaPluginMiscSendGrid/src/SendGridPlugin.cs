/*
 * Handles the plugin's lifecycle in the platform: install stores default SendGrid settings and
 * loads the localized resources, update reloads those resources so keys added between versions
 * appear, and uninstall deletes the settings and every resource under the plugin's key prefix.
 * Each override does its own work before calling the base method.
 */
using System;
using System.Threading.Tasks;
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;

namespace Fendalia.Plugin.Misc.SendGrid;

public class SendGridPlugin : BasePlugin, IMiscPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly ILanguageService _languageService;

    public SendGridPlugin(ISettingService settingService, ILocalizationService localizationService, IWebHelper webHelper, ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _languageService = languageService;
    }

    public override async Task InstallAsync()
    {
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
        // GetStoreLocation returns the store URL ending in a slash, so appending
        // Admin/SendGrid/Configure reaches the Configure action of the admin controller.
        return $"{_webHelper.GetStoreLocation()}Admin/SendGrid/Configure";
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<SendGridPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<SendGridSettings>();
        // Removes resources by prefix, so every key starting with Plugins.Misc.SendGrid is
        // deleted, including the menu title and the field labels.
        await _localizationService.DeleteLocaleResourcesAsync($"Plugins.Misc.SendGrid");
        await base.UninstallAsync();
    }
}
