/*
 * Extends the shared carrier shipment entity with a Packeta pickup status.
 */
using Fendalia.Nop.Shipping.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;

namespace Fendalia.Plugin.Shipping.Packeta.Core.Domain
{
    public class PacketaShipment : BaseCarrierShipment
    {
        public PacketaPickupStatus Status { get; set; }
    }
}
