using System;
using Fendalia.Plugin.Shipping.PPL.Models.Enums;
using Nop.Core;

namespace Fendalia.Plugin.Shipping.PPL.Domain;

/// <summary>
/// Stores one carrier shipment together with its recipient address, price, cash-on-delivery data,
/// parcel size and status.
/// </summary>
public class PPLShipment : BaseEntity
{
    #region createCustomer

    /// <summary>
    /// Has a foreign key to the customer table with cascade delete, so deleting the customer
    /// deletes this shipment and, through the next cascade, its events.
    /// </summary>
    public int CustomerId { get; set; }

    #endregion

    #region createShipmentPackages
    /// <summary>
    /// Gets or sets the ID of the related nopCommerce order.
    /// </summary>
    public int? OrderId { get; set; }

    /// <summary>
    /// Gets or sets the unique packageID returned by PPL after createShipmentPackages.
    /// </summary>
    public string? PPLPacketId { get; set; }

    /// <summary>
    /// Gets or sets the ShippingMethodId.
    /// </summary>
    public int? ShippingMethodId { get; set; }

    /// <summary>
    /// Gets or sets the unique shipmentID returned by PPL after createShipmentPackages.
    /// </summary>
    public int? ShipmentId { get; set; }
    #endregion

    #region PickUpPoint

    /// <summary>
    /// Gets or sets a value indicating whether delivery is to a pickupPoint.
    /// </summary>
    public bool IsPickupPoint { get; set; }

    /// <summary>
    /// Gets or sets the PickupPoint ID (PPL-level).
    /// </summary>
    public string? PickupPointId { get; set; }

    #endregion

    #region CreateShippmentBatch

    /// <summary>
    /// Gets or sets the batchId returned by PPL after createShipmentBatch.
    /// </summary>
    public string? PPLBatchId { get; set; }

    /// <summary>
    /// Gets or sets the carrierId used in PPL's batches API (for barcode download).
    /// </summary>
    public string? CarrierId { get; set; }
    #endregion
    #region CreateShippingPackages

    /// <summary>
    /// Gets or sets the carrier pickup point ID
    /// </summary>
    public string? CarrierPickupPointId { get; set; }
    #endregion
    #region Address

    /// <summary>
    /// Gets or sets the recipient name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the street address.
    /// </summary>
    public string Street { get; set; }

    /// <summary>
    /// Gets or sets the city.
    /// </summary>
    public string City { get; set; }

    /// <summary>
    /// Gets or sets the ZIP/Postal code.
    /// </summary>
    public string Zip { get; set; }

    /// <summary>
    /// Gets or sets the country (ISO 3166-1 alpha-2).
    /// </summary>
    public string Country { get; set; }

    /// <summary>
    /// Gets or sets the full formatted address.
    /// </summary>
    public string FormattedAddress { get; set; }
    #endregion
    #region 
    /// <summary>
    /// Gets or sets the shipping price charged to the customer.
    /// </summary>
    public decimal ShippingPrice { get; set; }

    /// <summary>
    /// Gets or sets the currency used (ISO 4217 code).
    /// </summary>
    public string Currency { get; set; }

    #endregion
    #region COD

    /// <summary>
    /// Gets or sets a value indicating whether Cash on Delivery (COD) is enabled.
    /// </summary>
    public bool UseCashOnDelivery { get; set; }

    /// <summary>
    /// Gets or sets the COD amount to be collected (if enabled).
    /// </summary>
    public decimal CashOnDeliveryAmount { get; set; }

    #endregion

    #region Dimensions

    /// <summary>
    /// Gets or sets the weight in kilograms.
    /// </summary>
    public decimal Weight { get; set; }

    /// <summary>
    /// Gets or sets whether dimensions were specified.
    /// </summary>
    public bool SpecifyDimensions { get; set; }

    /// <summary>
    /// Gets or sets the package length in centimeters.
    /// </summary>
    public decimal Length { get; set; }

    /// <summary>
    /// Gets or sets the package width in centimeters.
    /// </summary>
    public decimal Width { get; set; }

    /// <summary>
    /// Gets or sets the package height in centimeters.
    /// </summary>
    public decimal Height { get; set; }

    #endregion
    #region
    /// <summary>
    /// Gets or sets an optional note for the carrier.
    /// </summary>
    public string? Note { get; set; }

    #endregion

    #region Status

    /// <summary>
    /// Gets or sets the current status of the shipment.
    /// </summary>
    public PickupPointStatus Status { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of shipment creation.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }

    #endregion
}
