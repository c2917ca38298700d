/*
 * Supplies nopCommerce's tracking hooks for DPD shipments. Tracking URLs are built from a fixed
 * base URL plus the tracking number. Status events are read from the plugin's own DPD event table,
 * not requested from DPD at call time. The DPDShipment row linked to the nopCommerce shipment
 * gives the country that is attached to every returned event.
 */
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Shipping.Tracking;
using System.Threading.Tasks;
using Nop.Core.Domain.Shipping;
using System.Collections.Generic;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Trackers;

public class DPDShipmentTracker : IShipmentTracker
{
    private readonly IRepository<DPDShipmentEvent> _dpdShipmentEventRepository;
    private readonly IRepository<DPDShipment> _dpdShipmentRepository;
    private readonly ILogger _logger;

    public DPDShipmentTracker(
        IRepository<DPDShipmentEvent> dpdShipmentEventRepository,
        IRepository<DPDShipment> dpdShipmentRepository,
        ILogger logger)
    {
        _dpdShipmentEventRepository = dpdShipmentEventRepository;
        _dpdShipmentRepository = dpdShipmentRepository;
        _logger = logger;
    }

    public Task<string> GetUrlAsync(string trackingNumber, Shipment shipment = null)
    {
        // Uses the trackingNumber argument, falling back to the shipment's number when it is empty.
        var number = string.IsNullOrWhiteSpace(trackingNumber) ? shipment?.TrackingNumber : trackingNumber;
        // If both sources are empty or whitespace, the result is null rather than the bare base
        // URL.
        if (string.IsNullOrWhiteSpace(number))
        {
            return Task.FromResult<string>(null);
        }
        return Task.FromResult<string>(DPDDefaults.DPDTrackingUrl + number);
    }

    public async Task<IList<ShipmentStatusEvent>> GetShipmentEventsAsync(string trackingNumber, Shipment shipment = null)
    {
        // The trackingNumber argument is not used here; events can only be found through the
        // shipment.
        if (shipment == null)
        {
            await _logger.ErrorAsync("DPD: Failed to fetch shipment events, shipment is null.");
            return new List<ShipmentStatusEvent>();
        }

        // Only the first DPDShipment whose ShipmentId equals the nopCommerce shipment id is used.
        DPDShipment dpdShipment = await _dpdShipmentRepository.Table
            .Where(d => d.ShipmentId == shipment.Id)
            .FirstOrDefaultAsync();
        if (dpdShipment == null)
        {
            await _logger.ErrorAsync($"DPD: Failed to fetch shipment events, could not find DPDShipment with nopcommerce ShipmentID: {shipment.Id}");
            return new List<ShipmentStatusEvent>();
        }

        // dpdShipment was matched on ShipmentId == shipment.Id, so both sides of the ?? give the
        // same id. Events are sorted oldest first, and every event gets the same country code,
        // taken from the DPDShipment.
        return await _dpdShipmentEventRepository.Table
            .Where(e => e.NopShipmentId == (dpdShipment.ShipmentId ?? shipment.Id))
            .OrderBy(e => e.CreatedOnUtc)
            .Select(e => new ShipmentStatusEvent
            {
                EventName = e.EventDesc,
                Status = e.StatusCode,
                Location = e.Location,
                Date = e.CreatedOnUtc,
                CountryCode = dpdShipment.Country,
            })
            .ToListAsync();
    }
}
