/*
 * Hooks the plugin into the nopCommerce plugin lifecycle. Install and update add or refresh its
 * locale resources through LocalizationHelper before running the base plugin logic. Uninstall
 * deletes the resources under the plugin's name prefix first. The configuration page URL is built
 * from the store location.
 */
using System.Threading.Tasks;
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Plugins;

namespace Fendalia.Plugin.Misc.EshopManager.Infrastructure.PluginStartup;

/// <summary>
/// Represents the plugin
/// </summary>
public class EshopManagerPlugin : BasePlugin, IMiscPlugin
{
    #region Fields
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;
    /// <summary>
    /// Passed to DeleteLocaleResourcesAsync on uninstall, so every resource named under this prefix
    /// is removed.
    /// </summary>
    private const string _resourceNamePrefix = "Plugins.Misc.EshopManager";
    #endregion

    #region Ctor

    public EshopManagerPlugin(ILocalizationService localizationService,
        ILanguageService languageService,
        IWebHelper webHelper)
    {
        _localizationService = localizationService;
        _languageService = languageService;
        _webHelper = webHelper;
    }

    #endregion

    #region Methods

    public override async Task InstallAsync()
    {
        await LocalizationHelper
            .AddOrUpdateLocalizationAsync<EshopManagerPlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper
            .AddOrUpdateLocalizationAsync<EshopManagerPlugin>(_localizationService, _languageService);

        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _localizationService.DeleteLocaleResourcesAsync(_resourceNamePrefix);

        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // The admin path is appended straight after the store location with no separator of its
        // own.
        return $"{_webHelper.GetStoreLocation()}Admin/EshopManager/Configure";
    }

    #endregion
}
