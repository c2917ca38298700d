using Nop.Core;

namespace Fendalia.Nop.Shipping.Core.Domain
{
    /// <summary>
    /// Common tracking event domain shared between Fendalia shipping plugins.
    /// </summary>
    public class BaseShipmentEvent : BaseEntity
    {
        /// <summary>
        /// Gets or sets the carrier shipment identifier. Soft reference to the plugin's own shipment entity by Id (no navigation).
        /// </summary>
        public int CarrierShipmentId { get; set; }

        /// <summary>
        /// Gets or sets the nopCommerce shipment identifier. Soft reference by Id, no navigation.
        /// </summary>
        public int? NopShipmentId { get; set; }

        /// <summary>
        /// Gets or sets the human-readable event description, e.g. "Created", "Moving", "Delivered".
        /// </summary>
        public string EventDesc { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the plugin's internal status code. DPD example: "220" (XML status attribute of a DPD event).
        /// </summary>
        public string StatusCode { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the human-readable location where the event occurred. DPD example: "Spedice Dobruska".
        /// </summary>
        public string Location { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the UTC timestamp at which the carrier reported the event.
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }
    }
}
