using System;
using Nop.Core;
using Nop.Core.Domain.Orders;

namespace Fendalia.Plugin.Shipping.Packeta.Domain;

/// <summary>
/// Událost (změna stavu) zásilky Zásilkovny.
/// </summary>
public class PacketaShipmentEvent : BaseEntity
{
    /// <summary>
    /// Identifikátor zásilky (PacketaShipment)
    /// </summary>
    public int PacketaShipmentId { get; set; }

    /// <summary>
    /// Identifikátor zásilky (Shipment) v Nopu
    /// </summary>
    public int? NopShipmentId { get; set; }

    /// <summary>
    /// Popis události
    /// </summary>
    public string EventDesc { get; set; }

    /// <summary>
    /// Kód stavu z API
    /// </summary>
    public string StatusCode { get; set; }

    /// <summary>
    /// Místo události
    /// </summary>
    public string Location { get; set; }

    /// <summary>
    /// Stored as UTC; the events of a shipment are ordered by this value.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }
}
