/*
 * Registers the plugin with nopCommerce. Installing it saves default InvoiceSettings and loads
 * localized strings, updating it refreshes those strings, and uninstalling it removes the settings
 * and every resource under the Plugins.Widget.Invoice prefix. As a widget it places an admin
 * component among the order detail buttons and a public download component at the top of the
 * customer's order detail page. Its configuration link points at InvoiceController's Configure
 * action.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widget.Invoice.Infrastructure;
using Fendalia.Plugin.Widget.Invoice.Infrastructure.Settings;
using Fendalia.Plugin.Widget.Invoice.Presentation.ViewComponents;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure.PluginStartup;

public class InvoicePlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;
    public bool HideInWidgetList => false;

    public InvoicePlugin(
        ISettingService settingService,
        ILocalizationService localizationService,
        ILanguageService languageService,
        IWebHelper webHelper
    )
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;
        _webHelper = webHelper;
    }

    public override async System.Threading.Tasks.Task InstallAsync()
    {
        // Saving a new instance stores its initializer values, so invoicing is enabled,
        // auto-creation is on and the next number is 1 right after install.
        await _settingService.SaveSettingAsync(new InvoiceSettings());
        await LocalizationHelper.AddOrUpdateLocalizationAsync<InvoicePlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await LocalizationHelper.AddOrUpdateLocalizationAsync<InvoicePlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async System.Threading.Tasks.Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<InvoiceSettings>();
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Widget.Invoice");

        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // Builds an absolute store URL ending in Admin/Invoice/Configure, which is the admin route
        // to InvoiceController.Configure.
        return _webHelper.GetStoreLocation() + "Admin/Invoice/Configure";
    }

    public Task<IList<string>> GetWidgetZonesAsync()
        => Task.FromResult<IList<string>>(new List<string> { AdminWidgetZones.OrderDetailsButtons, PublicWidgetZones.OrderDetailsPageTop });

    /// <summary>
    /// Matches the two zone names returned by GetWidgetZonesAsync, and any other zone yields null.
    /// </summary>
    public Type GetWidgetViewComponent(string widgetZone)
        => widgetZone == AdminWidgetZones.OrderDetailsButtons
            ? typeof(InvoiceOrderButtonsViewComponent)
            : widgetZone == PublicWidgetZones.OrderDetailsPageTop
                ? typeof(PublicInvoiceDownloadViewComponent)
                : null;
}
