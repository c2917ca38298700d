using Nop.Core.Domain.Localization;
using Nop.Services.Cms;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using Fendalia.Nop.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.ProductAttachments.Presentation.ViewComponents;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure.PluginStartup;

/// <summary>
/// Plugin class for product attachments functionality in nopCommerce
/// Implements IWidgetPlugin interface to embed attachments in admin and public product pages
/// </summary>
public class ProductAttachmentPlugin : BasePlugin, IWidgetPlugin {
    private readonly ILanguageService _languageService;
    private readonly ILocalizationService _localizationService;

    public bool HideInWidgetList => false;

    public ProductAttachmentPlugin(
        ILanguageService languageService,
        ILocalizationService localizationService) {
        _languageService = languageService;
        _localizationService = localizationService;
    }

    /// <summary>
    /// Executed when plugin is installed - initializes localization resources
    /// </summary>
    public override async Task InstallAsync() {
        // Runs before the base install so the resource strings exist as soon as the plugin is
        // marked installed.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ProductAttachmentPlugin>(_localizationService, _languageService);
        await base.InstallAsync();
    }

    /// <summary>
    /// Executed when plugin is updated - refreshes localization resources
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion) {
        // Re-applies the resources on every version change, so strings added in a newer build
        // reach existing installs.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ProductAttachmentPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    /// <summary>
    /// Executed when plugin is uninstalled - only base uninstall, no additional cleanup
    /// </summary>
    public override async Task UninstallAsync() {
        // The attachment table and the localization strings stay in place after uninstall.
        await base.UninstallAsync();
    }

    public Task<IList<string>> GetWidgetZonesAsync() {
        // Only these two zones are registered, so nopCommerce renders the widget only on the admin
        // product block and the bottom of the public product page.
        return Task.FromResult<IList<string>>(new List<string>() { AdminWidgetZones.ProductDetailsBlock, PublicWidgetZones.ProductDetailsBottom });
    }

    public Type GetWidgetViewComponent(string widgetZone) {
        // Must cover every zone returned by GetWidgetZonesAsync; any other zone yields null and
        // nothing is rendered.
        if (widgetZone == AdminWidgetZones.ProductDetailsBlock)
            return typeof(ProductAttachmentListViewComponent);
        else if (widgetZone == PublicWidgetZones.ProductDetailsBottom)
            return typeof(ProductAttachmentPublicViewComponent);
        else return null;
    }
}
