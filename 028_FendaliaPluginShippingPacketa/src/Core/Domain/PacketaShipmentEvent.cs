/*
 * Declares the Packeta shipment event type, which adds no members to the shared base event.
 */
using Fendalia.Nop.Shipping.Core.Domain;

namespace Fendalia.Plugin.Shipping.Packeta.Core.Domain
{
    public class PacketaShipmentEvent : BaseShipmentEvent
    {
    }
}
