using Nop.Core;

namespace Fendalia.Nop.Shipping.Core.Domain
{
    /// <summary>
    /// Common carrier shipment entity shared between Fendalia shipping plugins.
    /// </summary>
    public class BaseCarrierShipment : BaseEntity
    {
        /// <summary>
        /// Gets or sets the customer identifier.
        /// </summary>
        public int CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the order identifier.
        /// </summary>
        public int? OrderId { get; set; }

        /// <summary>
        /// Gets or sets the shipping method identifier.
        /// </summary>
        public int? ShippingMethodId { get; set; }

        /// <summary>
        /// Gets or sets the shipment identifier.
        /// </summary>
        public int? ShipmentId { get; set; }

        /// <summary>
        /// Gets or sets the carrier shipment identifier.
        /// </summary>
        public string CarrierShipmentId { get; set; }

        /// <summary>
        /// Gets or sets the pickup point identifier.
        /// </summary>
        public string PickupPointId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether the shipping method belongs to a pickup point.
        /// </summary>
        public bool IsPickupPoint { get; set; }

        /// <summary>
        /// Gets or sets the carrier identifier.
        /// </summary>
        public string CarrierId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the carrier pickup point identifier.
        /// </summary>
        public string CarrierPickupPointId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the carrier pickup order identifier.
        /// </summary>
        public string CarrierPickupOrderId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the carrier pickup order date (UTC).
        /// </summary>
        public DateTime? CarrierPickupOrderDateUtc { get; set; }

        /// <summary>
        /// Gets or sets the carrier shipment creation date (UTC).
        /// </summary>
        public DateTime? CarrierShipmentCreatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the street.
        /// </summary>
        public string Street { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        public string City { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the ZIP code.
        /// </summary>
        public string Zip { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        public string Country { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the shipping price.
        /// </summary>
        public decimal ShippingPrice { get; set; }

        /// <summary>
        /// Gets or sets the formatted address.
        /// </summary>
        public string FormattedAddress { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether the shipment uses cash on delivery.
        /// </summary>
        public bool UseCashOnDelivery { get; set; }

        /// <summary>
        /// Gets or sets the cash on delivery amount.
        /// </summary>
        public decimal CashOnDeliveryAmount { get; set; }

        /// <summary>
        /// Gets or sets the shipment currency code.
        /// </summary>
        public string Currency { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the weight.
        /// </summary>
        public decimal Weight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dimensions are specified.
        /// </summary>
        public bool SpecifyDimensions { get; set; }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        public decimal Length { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public decimal Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public decimal Height { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the creation timestamp (UTC).
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }
    }
}
