using Fendalia.Nop.Shipping.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;

namespace Fendalia.Plugin.Shipping.PPL.Core.Domain
{
    /// <summary>
    /// Represents a PPL shipment entity.
    /// </summary>
    public class PPLShipment : BaseCarrierShipment
    {
        /// <summary>
        /// The Status property below drives linking in the order-placed consumer: records go from
        /// Created to LinkedToNopOrder.
        /// </summary>
        public string? PPLBatchId { get; set; }

        /// <summary>
        /// Gets or sets the status of PPL Shipment.
        /// </summary>
        public PickupPointStatus Status { get; set; }
    }

}
