using System.Net;

namespace Fendalia.Plugin.Shipping.PPL.Api.DTOs;

/// <summary>
/// Outcome of a shipment cancel; ErrorMessage is set only when Success is false.
/// </summary>
public class PPLCancelShipmentResponse
{
    public bool Success { get; set; }
    public string? ResponseContent { get; set; }
    public HttpStatusCode StatusCode { get; set; }
    public string? ErrorMessage { get; set; }
}
