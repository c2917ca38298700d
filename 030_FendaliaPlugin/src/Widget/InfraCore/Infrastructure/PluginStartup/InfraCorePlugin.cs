/*
 * Registers InfraCore with nopCommerce as both a misc and a widget plugin. Install and update both
 * add or refresh locale resources through LocalizationHelper before calling the base
 * implementation. Uninstall deletes resources under the Plugins.Misc.InfraCore prefix. On the
 * widget side it declares no zones and returns no view component.
 */
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
namespace Fendalia.Plugin.Widget.InfraCore.Infrastructure.PluginStartup;

/// <summary>
/// InfraCore Plugin implementation
/// </summary>
public class InfraCorePlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;
    public InfraCorePlugin(ISettingService settingService,
        ILocalizationService localizationService,
        ILanguageService languageService,
        IWebHelper webHelper)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;
        _webHelper = webHelper;
    }

    public bool HideInWidgetList { get; } = false;

    public override async Task InstallAsync()
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<InfraCorePlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<InfraCorePlugin>(_localizationService, _languageService);

        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        // Deletion works by prefix, so it also covers the Plugins.Misc.InfraCore.Menu.Title key
        // that the menu consumer reads.
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.InfraCore");

        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // The path is appended directly to the store location, and it matches the InfraCore
        // controller and Configure action that the admin menu item points to.
        return $"{_webHelper.GetStoreLocation()}Admin/InfraCore/Configure";
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        return Task.FromResult<IList<string>>(new List<string>());
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        return null;
    }
}
