/*
 * Registers the invoice plugin with nopCommerce as both a misc and a widget plugin. Install stores
 * default InvoiceSettings and loads localized strings, update reloads those strings, and uninstall
 * removes the settings and the plugin's locale resources. The host asks GetWidgetZonesAsync for
 * the zones to render in. It then calls GetWidgetViewComponent for each zone to pick either the
 * admin order-buttons component or the public invoice-download component.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Nop.MenuTemplate;
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widget.Invoice.Components;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Widget.Invoice;

public class InvoicePlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;

    /// <summary>
    /// False keeps the widget shown in the admin widget list.
    /// </summary>
    public bool HideInWidgetList => false;

    public InvoicePlugin(
        ISettingService settingService,
        ILocalizationService localizationService,
        ILanguageService languageService,
        IWebHelper webHelper)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;
        _webHelper = webHelper;
    }

    public override async Task InstallAsync()
    {
        // Saving a fresh instance stores its property initializers as the defaults.
        await _settingService.SaveSettingAsync(new InvoiceSettings());
        await LocalizationHelper.AddOrUpdateLocalizationAsync<InvoicePlugin>(_localizationService, _languageService);
        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Re-run on upgrade so resource strings are added or updated for the new version.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<InvoicePlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<InvoiceSettings>();
        // Deletes every locale resource whose key starts with this prefix.
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Widget.Invoice");
        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // Points the plugin's configure link at the admin Invoice Configure route under the store
        // URL.
        return $"{_webHelper.GetStoreLocation()}Admin/Invoice/Configure";
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        return Task.FromResult<IList<string>>(new List<string>
        {
            AdminWidgetZones.OrderDetailsButtons,
            PublicWidgetZones.OrderDetailsPageTop
        });
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        if (widgetZone == AdminWidgetZones.OrderDetailsButtons)
        {
            return typeof(InvoiceOrderButtonsViewComponent);
        }

        if (widgetZone == PublicWidgetZones.OrderDetailsPageTop)
        {
            return typeof(PublicInvoiceDownloadViewComponent);
        }

        // Any other zone gets no component.
        return null;
    }
}
