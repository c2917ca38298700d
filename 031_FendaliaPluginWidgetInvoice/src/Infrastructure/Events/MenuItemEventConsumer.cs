/*
 * Gives the base menu consumer the values for this plugin's admin menu entry: the system name, a
 * localized title, the target controller and action, and an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure.Events;

public class MenuItemEventConsumer : BaseFendaliaMenuConsumer
{
    private readonly ILocalizationService _localizationService;

    public MenuItemEventConsumer(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }
    protected override string PluginSystemName => InvoiceDefaults.PluginSystemName;

    protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Widget.Invoice.Menu.Title").Result;

    /// <summary>
    /// Resolves to "Invoice", which is the InvoiceController name, so together with the Configure
    /// action the entry opens the plugin's settings page.
    /// </summary>
    protected override string ConfigureController => InvoiceDefaults.InvoiceAdminMenuItemSystemName;

    protected override string ConfigureAction => "Configure";

    protected override string IconClassName => "fas fa-file-invoice";
}
