using Nop.Web.Framework.Models;

namespace Fendalia.Nop.Shipping.Presentation.Models;

/// <summary>
/// Row for shipment list (search results). Common to all carriers.
/// </summary>
public record CarrierShipmentListItemModel : BaseNopEntityModel
{
    /// <summary>
    /// Carrier's shipment number.
    /// </summary>
    public string CarrierShipmentNumber { get; init; } = "";

    /// <summary>
    /// Nop shipment ID for linking.
    /// </summary>
    public int? NopShipmentId { get; init; }

    /// <summary>
    /// Null when the shipment is not linked to an order.
    /// </summary>
    public int? OrderId { get; init; }
    public decimal Weight { get; init; }

    public bool UseCashOnDelivery { get; init; }
    /// <summary>
    /// Shown as text; "-" is the placeholder when there is no cash-on-delivery amount.
    /// </summary>
    public string CashOnDeliveryAmount { get; init; } = "-";

    /// <summary>
    /// Carrier's pickup order ID.
    /// </summary>
    public string CarrierPickupOrderId { get; init; } = "";

    /// <summary>
    /// All timestamps are UTC and null until the step happens.
    /// </summary>
    public DateTime? CarrierPickupOrderDateUtc { get; init; }
    public DateTime? CreatedOnUtc { get; init; }
    public DateTime? SentOnUtc { get; init; }
    public DateTime? DeliveredOnUtc { get; init; }

    /// <summary>
    /// Short status for list display.
    /// </summary>
    public string StatusText { get; init; } = "";
}
