/*
 * Gives nopCommerce's shipment tracking a DPD tracking link and the event history stored by the
 * DPD shipment service. The link is built from the tracking number alone. The history is read from
 * the database through the DPD shipment linked to the nop shipment, so no DPD API call is made
 * here.
 */
using Fendalia.Plugin.Shipping.DPD.Domain;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Shipping.Tracking;

namespace Fendalia.Plugin.Shipping.DPD.Services
{
    public class DPDShipmentTracker : IShipmentTracker
    {
        #region Fields

        private readonly IRepository<DPDShipmentEvent> _dpdShipmentEventRepository;
        private readonly IRepository<DPDShipment> _dpdShipmentRepository;
        private readonly ILogger _logger;

        #endregion

        #region Ctor

        public DPDShipmentTracker(IRepository<DPDShipmentEvent> dpdShipmentEventRepository,
            IRepository<DPDShipment> dpdShipmentRepository,
            ILogger logger)
        {
            _dpdShipmentEventRepository = dpdShipmentEventRepository;
            _dpdShipmentRepository = dpdShipmentRepository;
            _logger = logger;
        }

        #endregion

        #region Methods

        public Task<string> GetUrlAsync(string trackingNumber, Nop.Core.Domain.Shipping.Shipment shipment = null) 
        {
            // Uses the trackingNumber argument, falling back to the shipment's number when it is empty.
            var number = string.IsNullOrWhiteSpace(trackingNumber) ? shipment?.TrackingNumber : trackingNumber;
            if (string.IsNullOrWhiteSpace(number))
                return Task.FromResult<string>(null);

            // The number is appended as given to the configured tracking URL prefix.
            return Task.FromResult(DPDDefaults.DPDTrackingUrl + number);
        }

        /// <summary>
        /// The trackingNumber argument is not used; events are found only through the shipment. A
        /// null shipment, or a nop shipment with no DPD record, logs an error and returns an empty
        /// list.
        /// </summary>
        public async Task<IList<ShipmentStatusEvent>> GetShipmentEventsAsync(string trackingNumber, Nop.Core.Domain.Shipping.Shipment shipment = null)
        {
            if(shipment == null)
            {
                await _logger.ErrorAsync("DPD: Failed to fetch shipment events, shipment is null.");
                return new List<ShipmentStatusEvent>();
            }

            var dpdShipment = await _dpdShipmentRepository.Table
                .FirstOrDefaultAsync(d => d.ShipmentId == shipment.Id);

            if (dpdShipment == null)
            {
                await _logger.ErrorAsync($"DPD: Failed to fetch shipment events, could not find DPDShipment with nopcommerce ShipmentID: {shipment.Id}");
                return new List<ShipmentStatusEvent>();
            } 

            // Events are matched on NopShipmentId, so an event stored with a null NopShipmentId
            // never appears here. They are listed oldest first, and each one takes the DPD
            // shipment's Country as its country code.
            var shipmentEvents = await _dpdShipmentEventRepository.Table
                .Where(e => e.NopShipmentId == (dpdShipment.ShipmentId ?? shipment.Id))
                .OrderBy(e => e.CreatedOnUtc)
                .Select(e => new ShipmentStatusEvent
                {
                    EventName = e.EventDesc,
                    Status = e.StatusCode,
                    Location = e.Location,
                    Date = e.CreatedOnUtc,
                    CountryCode = dpdShipment.Country
                })
                .ToListAsync();

            return shipmentEvents;
        }

        #endregion
    }
}
