using System;
using Fendalia.Plugin.Shipping.Packeta.Models.Enums;
using Nop.Core;

using Nop.Core.Domain.Orders;

namespace Fendalia.Plugin.Shipping.Packeta.Domain;

/// <summary>
/// Zásilka odeslaná přes Zásilkovnu.
/// Historie jejích stavů je v PacketaShipmentEvent.
/// </summary>
public class PacketaShipment : BaseEntity
{
    /// <summary>
    /// Zákazník, kterému patří tato zásilka
    /// </summary>
    public int CustomerId { get; set; }
    
    /// <summary>
    /// Identifikátor objednávky
    /// </summary>
    public int? OrderId { get; set; } 
    
    /// <summary>
    /// ID zásilky v systému Zásilkovny
    /// </summary>
    public string PacketaPacketId { get; set; }

    /// <summary>
    /// Klíč zvolené dopravní metody (ShippingMethod)
    /// </summary>
    public int? ShippingMethodId { get; set; }

    /// <summary>
    /// Identifikátor zásilky (Shipment) v Nopu
    /// </summary>
    public int? ShipmentId { get; set; }

    /// <summary>
    /// True pokud se odesílá na pobočku
    /// </summary>
    public bool IsPickupPoint { get; set; }

    /// <summary>
    /// ID Pobočky
    /// </summary>
    public string PickupPointId { get; set; }

    /// <summary>
    /// Identifikátor dopravce
    /// </summary>
    public string CarrierId { get; set; }

    /// <summary>
    /// Externí ID výdejního místa dopravce
    /// </summary>
    public string CarrierPickupPointId { get; set; }
    /// <summary>
    /// Recipient address fields.
    /// </summary>
    public string Name { get; set; }
    public string Street { get; set; }
    public string City { get; set; }
    public string Zip { get; set; }
    public string Country { get; set; }

    /// <summary>
    /// Formátovaná adresa
    /// </summary>
    public string FormattedAddress { get; set; }

    /// <summary>
    /// Za kolik byla zásilka odeslána
    /// </summary>
    public decimal ShippingPrice { get; set; }
    /// <summary>
    /// Currency code of ShippingPrice.
    /// </summary>
    public string Currency { get; set; }

    public bool UseCashOnDelivery { get; set; }
    /// <summary>
    /// Relevant only when UseCashOnDelivery is true.
    /// </summary>
    public decimal CashOnDeliveryAmount { get; set; }

    /// <summary>
    /// Hmotnost zásilky
    /// </summary>
    public decimal Weight { get; set; }
    /// <summary>
    /// Length, width and height are meaningful only when SpecifyDimensions is true.
    /// </summary>
    public bool SpecifyDimensions { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public string Note { get; set; }

    /// <summary>
    /// Stav zásilky
    /// </summary>
    public PacketaPickupStatus Status { get; set; }

    /// <summary>
    /// Stored as UTC.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }
}
