using System;
using Nop.Core;

namespace Fendalia.Plugin.Shipping.PPL.Domain;

/// <summary>
/// Represents a tracking event for a PPL shipment.
/// </summary>
public class PPLShipmentEvent : BaseEntity
{
    /// <summary>
    /// Gets or sets the related PPL shipment ID.
    /// </summary>
    public int PPLShipmentId { get; set; }

    /// <summary>
    /// Gets or sets the related nopCommerce shipment ID.
    /// </summary>
    public int? NopShipmentId { get; set; }

    /// <summary>
    /// Gets or sets the description of the event.
    /// </summary>
    public string EventDesc { get; set; }

    /// <summary>
    /// Gets or sets the status code of the event.
    /// </summary>
    public string? StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the location (if any provided).
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the event was recorded.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }
}
