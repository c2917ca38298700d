/*
 * Registers the invoice plugin in the shared menu template by supplying the base consumer with its
 * system name, localized title, configure route and icon.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Widget.Invoice.Consumers;

/// <summary>
/// Represents method to menu item added event handler
/// </summary>
public class MenuItemEventConsumer(
    ILocalizationService localizationService) : BaseFendaliaMenuConsumer
{
    #region Fields

    protected override string PluginSystemName => InvoiceDefaults.PluginSystemName;
    /// <summary>
    /// The title is looked up in the localization resources, and this happens again each time the
    /// property is read.
    /// </summary>
    protected override string PluginTitle => localizationService.GetResourceAsync("Plugins.Widget.Invoice.Menu.Title").Result;
    protected override string ConfigureController => InvoiceDefaults.InvoiceAdminMenuItemSystemName;
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-file-invoice";

    #endregion
}
