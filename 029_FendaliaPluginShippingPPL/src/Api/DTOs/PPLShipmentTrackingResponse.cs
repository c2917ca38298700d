namespace Fendalia.Plugin.Shipping.PPL.Api.DTOs;

/// <summary>
/// One shipment of the tracking search: its overall state and its track-and-trace history.
/// </summary>
public class PPLShipmentTrackingResponse
{
    public string? ShipmentNumber { get; set; }
    public string? ShipmentState { get; set; }
    public PPLTrackAndTrace? TrackAndTrace { get; set; }
}

/// <summary>
/// Events run oldest first; the Last* fields repeat the newest one.
/// </summary>
public class PPLTrackAndTrace
{
    public List<TrackEvent> Events { get; set; } = new();
    public string? LastEventCode { get; set; }
    public string? LastEventName { get; set; }
    public DateTime? LastEventDate { get; set; }
}

/// <summary>
/// StatusId is a code of the status code list.
/// </summary>
public class TrackEvent
{
    public int StatusId { get; set; }
}
