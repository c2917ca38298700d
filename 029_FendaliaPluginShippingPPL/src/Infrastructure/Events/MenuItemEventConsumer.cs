/*
 * Supplies the plugin's admin menu entry by filling in the values that the shared base consumer
 * needs: the plugin's system name, a localized title, the configuration controller and action, and
 * an icon class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Cms;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Events;

public class MenuItemEventConsumer(
    ILocalizationService localizationService
    ) : BaseFendaliaMenuConsumer
{
    protected override string PluginSystemName => PPLDefaults.PluginSystemName;
    /// <summary>
    /// The title is resolved by blocking on the asynchronous resource lookup each time the property
    /// is read, so the current language applies at that moment.
    /// </summary>
    protected override string PluginTitle => localizationService.GetResourceAsync("Plugins.Shipping.PPL.Menu.Title").Result;
    protected override string ConfigureController => PPLDefaults.PPLAdminMenuItemSystemName;
    protected override string ConfigureAction => "Configure";
    protected override string IconClassName => "fas fa-truck-moving";
}
