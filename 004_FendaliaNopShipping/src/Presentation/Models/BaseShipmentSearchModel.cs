/*
 * Holds the paging and filter values for a shipment list search, defaulting to the first page of
 * 15 rows. The date, shipment number and receiver filters are optional and stay null when unset.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Fendalia.Nop.Shipping.Presentation.Models;

public class BaseShipmentSearchModel
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 15;

    [DisplayName("Počáteční datum")]
    public DateTime? FromDate { get; set; }

    [DisplayName("Koncové datum")]
    public DateTime? ToDate { get; set; }

    [DisplayName("Číslo zásilky")]
    public string? ShipmentNumber { get; set; }

    public string? Receiver { get; set; }

    public bool OnlyNotSent { get; set; }

    public bool OnlyNotDelivered { get; set; }

    public bool IncludeDeleted { get; set; }

    /// <summary>
    /// Hledat v archivu.
    /// </summary>
    public bool SearchArchive { get; set; }
}
