/*
 * Registers the plugin with nopCommerce as a widget that renders in two public zones. Install and
 * update both add or update localization resources through LocalizationHelper before handing off
 * to the base plugin logic, while uninstall only calls the base. The zone list returned by
 * GetWidgetZonesAsync and the mapping in GetWidgetViewComponent must stay in step, because a zone
 * offered without a matching branch gets no component.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Cms;

using Fendalia.Plugin.Widgets.SimpleUserAccount.Presentation.ViewComponents;
using Fendalia.Nop.Utils;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Widgets.SimpleUserAccount.Infrastructure.PluginStartup;

public class OrderHistoryPlugin : BasePlugin, IWidgetPlugin
{
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;

    /// <summary>
    /// False keeps the plugin listed in the admin widget list.
    /// </summary>
    public bool HideInWidgetList => false;

    public OrderHistoryPlugin(ILocalizationService localizationService, ILanguageService languageService)
    {
        _localizationService = localizationService;
        _languageService = languageService;
    }

    public override async Task InstallAsync()
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<OrderHistoryPlugin>(_localizationService, _languageService);
        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Updates run the same localization step as install, so resources added since the
        // installed version are written too.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<OrderHistoryPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await base.UninstallAsync();
    }

    public Task<IList<string>> GetWidgetZonesAsync() => Task.FromResult<IList<string>>(new List<string>
    {
        PublicWidgetZones.CustomerInfoTop,
        PublicWidgetZones.MainColumnAfter,
    });

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // The account panel goes to CustomerInfoTop and the order list to MainColumnAfter.
        if (widgetZone == PublicWidgetZones.CustomerInfoTop)
            return typeof(CustomerInfoViewComponent);

        if (widgetZone == PublicWidgetZones.MainColumnAfter)
            return typeof(OrderHistoryViewComponent);

        // Any zone other than the two above gets null, meaning this plugin renders nothing there.
        return null;
    }
}
