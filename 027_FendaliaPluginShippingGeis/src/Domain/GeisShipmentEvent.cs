using Fendalia.Nop.Shipping.Core.Domain;

namespace Fendalia.Plugin.Shipping.Geis.Domain;

/// <summary>
/// Represents an event of a shipment
/// </summary>
public class GeisShipmentEvent : BaseShipmentEvent
{
}
