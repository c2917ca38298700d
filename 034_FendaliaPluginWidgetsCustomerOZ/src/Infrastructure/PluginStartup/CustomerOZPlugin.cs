/*
 * Registers the plugin as a widget and sets up its data on install and update. Installation saves
 * a default settings object whose session key is "OzCustomerID" and adds the localization
 * resources; update adds or refreshes those resources. Two public header zones are declared, and
 * GetWidgetViewComponent maps each to its view component. The saved key is the one the controller
 * and the order consumer read.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Settings;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.PluginStartup;

public class CustomerOZPlugin : BasePlugin, IWidgetPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;

    /// <summary>
    /// false keeps the plugin visible in the admin widget list.
    /// </summary>
    public bool HideInWidgetList => false;

    public CustomerOZPlugin(
        ISettingService settingService,
        ILocalizationService localizationService,
        ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;
    }

    public override async Task InstallAsync()
    {
        // Initilize plugin default settings.
        var settings = new CustomerOzSettings
        {
            OzCustomerIdKey = "OzCustomerID"
        };
        // Without this saved key, the controller's switch actions return the OzErpIdKeyNotFound
        // error.
        await _settingService.SaveSettingAsync(settings);

        // Localization resources
        await _localizationService.AddOrUpdateLocalizationAsync<CustomerOZPlugin>(_languageService);


        await base.InstallAsync();
    }

    /// <summary>
    /// Resources are refreshed on each version change so new keys appear without reinstalling.
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await _localizationService.AddOrUpdateLocalizationAsync<CustomerOZPlugin>(_languageService);
        
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await base.UninstallAsync();
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        return Task.FromResult<IList<string>>(new List<string>
        {
            PublicWidgetZones.HeaderSelectors,
            PublicWidgetZones.HeaderLinksBefore
        });
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        if (widgetZone == PublicWidgetZones.HeaderSelectors)
            return typeof(Fendalia.Plugin.Widgets.CustomerOZ.Presentation.ViewComponents.ReturnToOzButtonViewComponent);
        if (widgetZone == PublicWidgetZones.HeaderLinksBefore)
            return typeof(Fendalia.Plugin.Widgets.CustomerOZ.Presentation.ViewComponents.HeaderOZViewComponent);

        // Any other zone gets null, meaning no component is shown for it.
        return null!;
    }
}
