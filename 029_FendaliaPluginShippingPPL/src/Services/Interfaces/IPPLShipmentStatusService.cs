/*
 * Declares how PPL shipment statuses are processed and two ways to record a shipment event, from
 * separate values or from a ready PPLShipmentEvent.
 */
using Fendalia.Plugin.Shipping.PPL.Core.Domain;

namespace Fendalia.Plugin.Shipping.PPL.Services.Interfaces;

public interface IPPLShipmentStatusService
{
    Task ProccessPPLShipmentStatuses();

    /// <summary>
    /// nopShipmentId may be null, and location becomes an empty string when it is left out.
    /// </summary>
    Task AddPPLShipmentEventAsync(int CarrierShipmentId, int? nopShipmentId, string statusCode, string description, string location = "");

    Task AddPPLShipmentEventAsync(PPLShipmentEvent shipmentEvent);
}
