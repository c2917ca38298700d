/*
 * Builds tracking links and event histories for shipments from local data only, without calling
 * the carrier. GetUrlAsync appends a tracking number to a fixed base URL. GetShipmentEventsAsync
 * first finds the Geis record linked to a shipment, then reads that shipment's stored events
 * oldest first and maps them to status events, stamping each with the record's country.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.Geis.Domain;
using Nop.Core;
using Nop.Core.Domain.Shipping;

using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Shipping.Tracking;


namespace Fendalia.Plugin.Shipping.Geis.Services
{
    public class GeisShipmentTracker : IShipmentTracker
    {
        private readonly IRepository<GeisShipmentEvent> _GeisShipmentEventRepository;
        private readonly IRepository<GeisShipment> _GeisShipmentRepository;
        private readonly ILogger _logger;

        public GeisShipmentTracker(IRepository<GeisShipmentEvent> GeisShipmentEventRepository, IRepository<GeisShipment> GeisShipmentRepository, ILogger logger)
        {
            _GeisShipmentEventRepository = GeisShipmentEventRepository;
            _GeisShipmentRepository = GeisShipmentRepository;
            _logger = logger;
        }

        public Task<string> GetUrlAsync(string trackingNumber, Shipment shipment = null)
        {
            // Uses the trackingNumber argument, falling back to the shipment's number when it is empty.
            var number = string.IsNullOrWhiteSpace(trackingNumber) ? shipment?.TrackingNumber : trackingNumber;
            if (string.IsNullOrWhiteSpace(number))
            {
                // Returns null rather than a URL when both sources are blank, e.g. trackingNumber
                // "" and shipment null.
                return Task.FromResult<string>(null);
            }

            // Plain concatenation with no URL encoding of the number.
            return Task.FromResult(GeisDefaults.GeisTrackingUrl + number);
        }


        public async Task<IList<ShipmentStatusEvent>> GetShipmentEventsAsync(string trackingNumber, Shipment shipment = null)
        {
            // The trackingNumber argument is never used; events are found only through the
            // shipment's Id, so a missing shipment yields an empty list instead of an exception.
            if (shipment == null)
            {
                await _logger.ErrorAsync($"Geis: Failed to fetch shipment events, shipment is null.");
                return new List<ShipmentStatusEvent>();
            }

            var GeisShipment = await _GeisShipmentRepository.Table.Where(d => d.ShipmentId == shipment.Id).FirstOrDefaultAsync();
            if (GeisShipment == null)
            {
                await _logger.ErrorAsync($"Geis: Failed to fetch shipment events, could not find GeisShipment with nopcommerce ShipmentID: {shipment.Id}");
                return new List<ShipmentStatusEvent>();
            }
            // The record was matched on ShipmentId equal to shipment.Id, so the filter key here is
            // shipment.Id. Every event gets the same CountryCode, taken from that record.
            return await _GeisShipmentEventRepository.Table.Where(e => e.NopShipmentId == (GeisShipment.ShipmentId ?? shipment.Id)).OrderBy(e => e.CreatedOnUtc)
                .Select(e => new ShipmentStatusEvent()
                {
                    EventName = e.EventDesc,
                    Status = e.StatusCode,
                    Location = e.Location,
                    Date = e.CreatedOnUtc,
                    CountryCode = GeisShipment.Country
                })
                .ToListAsync();
        }
    }
}
