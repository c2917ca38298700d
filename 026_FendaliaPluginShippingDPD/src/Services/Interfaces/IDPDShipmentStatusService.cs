using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.DPD.Services.Interfaces
{
    /// <summary>
    /// Service interface for processing and managing DPD shipment statuses.
    /// Provides methods to sync status from DPD API, handle tracking information,
    /// and log shipment events in the Nop system.
    /// </summary>
    public interface IDPDShipmentStatusService
    {
        /// <summary>
        /// DPD shipment status entry point
        /// It checks if any of the orders are paid, so that status updating from DPD can continue
        /// API GetParcelTrackingStatus
        /// if statuses exist - call handling
        /// if not - continue
        /// </summary>
        Task ProccessDPDShipmentStatuses();

        /// <summary>
        /// Adds DPD shipment event.
        /// </summary>
        Task AddDPDShipmentEventAsync(int CarrierShipmentId, int? nopShipmentId, string statusCode, string description, string location = "");

        /// <summary>
        /// Adds a DPD shipment event to the Nop database.
        /// </summary>
        /// <param name="shipmentEvent"></param>
        /// <returns></returns>
        Task AddDPDShipmentEventAsync(DPDShipmentEvent shipmentEvent);
    }
}
