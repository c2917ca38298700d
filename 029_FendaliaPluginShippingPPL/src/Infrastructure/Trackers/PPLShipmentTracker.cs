/*
 * Gives nopCommerce a PPL tracking link and a shipment's status history, both built without
 * calling the carrier. The link is the tracking number appended to the fixed PPL tracking address.
 * The history comes from event rows already stored in the database, reached through the PPL
 * shipment row linked to the nopCommerce shipment.
 */
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Shipping.Tracking;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Trackers;

public class PPLShipmentTracker : IShipmentTracker
{
    private readonly IRepository<PPLShipmentEvent> _pplShipmentEventRepository;
    private readonly IRepository<PPLShipment> _pplShipmentRepository;
    private readonly ILogger _logger;

    public PPLShipmentTracker(
        IRepository<PPLShipmentEvent> pplShipmentEventRepository,
        IRepository<PPLShipment> pplShipmentRepository,
        ILogger logger)
    {
        _pplShipmentEventRepository = pplShipmentEventRepository;
        _pplShipmentRepository = pplShipmentRepository;
        _logger = logger;
    }

    public Task<string> GetUrlAsync(string trackingNumber, Shipment shipment = null)
    {
        // The tracking number is the trackingNumber argument, falling back to the shipment's
        // when the argument is empty.
        var number = string.IsNullOrWhiteSpace(trackingNumber) ? shipment?.TrackingNumber : trackingNumber;
        // When neither the argument nor the shipment gives a number, null is returned instead of a
        // bare tracking address, so no link is offered.
        if (string.IsNullOrWhiteSpace(number))
        {
            return Task.FromResult<string>(null);
        }

        // Example: tracking number 40012345 yields the PPL tracking address with 40012345 appended
        // as the shipmentId query value.
        return Task.FromResult($"{PPLDefaults.PPLTrackingUrl}{number}");
    }

    public async Task<IList<ShipmentStatusEvent>> GetShipmentEventsAsync(string trackingNumber, Shipment shipment = null)
    {
        // Get shipment from DB (to get PPLShipmentID)
        if (shipment == null)
        {
            // Without a shipment there is no ID to look up, so the failure is logged and an empty
            // list is returned rather than throwing; every path here returns a list.
            await _logger.ErrorAsync("PPL: Failed to fetch shipment events, shipment is null.");
            return new List<ShipmentStatusEvent>();
        }

        // The first PPL shipment row for this nopCommerce shipment supplies the country code
        // copied onto every returned event, which are read in creation order.
        var pplShipment = await _pplShipmentRepository.Table.Where(d => d.ShipmentId == shipment.Id).FirstOrDefaultAsync();
        if (pplShipment == null)
        {
            await _logger.ErrorAsync($"PPL: Failed to fetch shipment events, could not find PPLShipment with nopcommerce ShipmentID: {shipment.Id}");
            return new List<ShipmentStatusEvent>();
        }
        // Get PPL shipment events from DB
        return await _pplShipmentEventRepository.Table.Where(e => e.NopShipmentId == (pplShipment.ShipmentId??shipment.Id)).OrderBy(e => e.CreatedOnUtc).Select(e => new ShipmentStatusEvent
        {
            EventName = e.EventDesc,
            Status = e.StatusCode,
            Location = e.Location,
            Date = e.CreatedOnUtc,
            CountryCode = pplShipment.Country
        }).ToListAsync();
    }
}
