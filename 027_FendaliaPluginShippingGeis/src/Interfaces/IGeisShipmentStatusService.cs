/*
 * Contract that processes Geis shipment statuses and records shipment events, either from a ready
 * event or from carrier and Nop shipment ids, status code, description and optional location.
 */
using Fendalia.Plugin.Shipping.Geis.Domain;

namespace Fendalia.Plugin.Shipping.Geis.Interfaces
{
    public interface IGeisShipmentStatusService
    {      
        Task ProcessGeisShipmentStatusesAsync();
        Task AddGeisShipmentEventAsync(GeisShipmentEvent shipmentEvent);
        Task AddGeisShipmentEventAsync(int carrierShipmentId, int? nopShipmentId,
            string statusCode, string description, string location = "");
    }

}
