/*
 * Holds the order-sync settings form: the number of days, the store scope being edited, and
 * whether that days value is overridden for the store.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Models;

public record ConfigurationModel : BaseNopModel
{
    [NopResourceDisplayName("Plugins.Widgets.DataSynchronization.SynchronizationOrders.Configuration.OrderSyncDaysField")]
    public int OrderSyncDays { get; set; }

    public int ActiveStoreScopeConfiguration { get; set; }

    public bool OrderSyncDays_OverrideForStore { get; set; }
}
