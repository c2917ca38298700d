using Fendalia.Nop.Shipping.Core.Domain;

namespace Fendalia.Nop.Shipping.Services.Interfaces
{
    /// <summary>
    /// Shared contract for querying carrier tracking events across Fendalia shipping plugins.
    /// </summary>
    public interface ICarrierShipmentEventService<TEvent> where TEvent : BaseShipmentEvent
    {
        /// <summary>
        /// Returns the most recent event per carrier shipment id for the supplied list of shipment ids.
        /// </summary>
        Task<IDictionary<int, TEvent>> GetLastEventsByShipmentIdsAsync(List<int> shipmentIds);
    }
}
