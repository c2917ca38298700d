using Fendalia.Plugin.Shipping.PPL.Core.Enums;

namespace Fendalia.Plugin.Shipping.PPL.Api.DTOs;

/// <summary>
/// Body of POST /order/batch: the orders (collections) to book.
/// </summary>
public class PPLOrderBatchRequest
{
    public List<PPLOrderRequest> Orders { get; set; } = new();
}

/// <summary>
/// One collection order; ReferenceId is what a later cancel names as the order reference.
/// </summary>
public class PPLOrderRequest
{
    public PPLOrderType OrderType { get; set; }
    public string? ReferenceId { get; set; }
    public string? Note { get; set; }
    public string? CustomerReference { get; set; }
    public DateTime SendDate { get; set; }
    public DateTime? SendTimeFrom { get; set; }
    public DateTime? SendTimeTo { get; set; }
    public PPLProduct ProductType { get; set; }
    public int ShipmentCount { get; set; }
    public PPLOrderParty? Sender { get; set; }
    public PPLOrderParty? Recipient { get; set; }
    public string? Email { get; set; }
}

public class PPLOrderParty
{
    public string? Name { get; set; }
    public string? Name2 { get; set; }
    public string? Street { get; set; }
    public string? City { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }
    public string? Contact { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
}

/// <summary>
/// The references go into the query string of POST /order/cancel, the note into its body.
/// </summary>
public class PPLCancelOrderRequest
{
    public string? CustomerReference { get; set; }
    public string? OrderReference { get; set; }
    public string? Note { get; set; }
}

/// <summary>
/// Problem details of a failed order call.
/// </summary>
public class PPLOrderErrorDetails
{
    public string? Detail { get; set; }
    public string? Title { get; set; }
}
