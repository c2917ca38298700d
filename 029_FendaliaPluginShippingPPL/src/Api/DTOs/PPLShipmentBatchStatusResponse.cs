namespace Fendalia.Plugin.Shipping.PPL.Api.DTOs;

/// <summary>
/// State of a shipment batch; an item's shipmentNumber stays empty until PPL assigns it.
/// </summary>
public class PPLShipmentBatchStatusResponse
{
    public List<PPLShipmentBatchItem>? items { get; set; }
}

public class PPLShipmentBatchItem
{
    public string? shipmentNumber { get; set; }
}
