using Nop.Core;

namespace Fendalia.Nop.Shipping.Presentation.Models;

/// <summary>
/// List of shipments for a carrier (main list view).
/// </summary>
public class CarrierShipmentListModel<TItem>
{
    /// <summary>
    /// Null-forgiving defaults: both must be set before the model is rendered.
    /// </summary>
    public BaseShipmentSearchModel Search { get; set; } = null!;

    public string? PluginSystemName { get; set; }
    public IPagedList<TItem> Shipments { get; set; } = null!;
}
