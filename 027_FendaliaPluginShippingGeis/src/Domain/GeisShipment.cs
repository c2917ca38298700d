using Fendalia.Nop.Shipping.Core.Domain;
using Fendalia.Nop.Shipping.Core.Enums;

namespace Fendalia.Plugin.Shipping.Geis.Domain;

/// <summary>
/// Represents shipment associated with a nopCommerce order
/// </summary>
public class GeisShipment : BaseCarrierShipment
{
    /// <summary>
    /// Holds the status mapped by GeisStatusMapper, which is Unknown when nothing matches.
    /// </summary>
    public PickupStatus Status { get; set; }
}
