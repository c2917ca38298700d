using System.ServiceModel;
using Fendalia.Plugin.Shipping.Packeta.Domain;
using InvalidOperationException = System.InvalidOperationException;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Shipping.Tracking;
using Task = System.Threading.Tasks.Task;

namespace Fendalia.Plugin.Shipping.Packeta.Services;

/// <summary>
///     Represents the shipment tracker
/// </summary>
public class PacketaShipmentTracker : IShipmentTracker
{
    #region Fields
    private readonly IRepository<PacketaShipmentEvent> _packetaShipmentEventRepository;
    private readonly IRepository<PacketaShipment> _packetaShipmentRepository;
    private readonly ILogger _logger;
    #endregion

    #region Ctor

    public PacketaShipmentTracker(
        IRepository<PacketaShipmentEvent> packetaShipmentEventRepository,
        IRepository<PacketaShipment> packetaShipmentRepository, ILogger logger)
    {
        _packetaShipmentEventRepository = packetaShipmentEventRepository;
        _packetaShipmentRepository = packetaShipmentRepository;
        _logger = logger;
    }

    #endregion

    #region Methods

    /// <summary>
    ///     Get URL for tracking page
    /// </summary>
    /// <param name="trackingNumber">Tracking number</param>
    /// <param name="shipment">Shipment</param>
    /// <returns>URL of tracking page</returns>
    public Task<string> GetUrlAsync(string trackingNumber, Shipment? shipment = null)
    {
        // The link is built from the trackingNumber argument, falling back to shipment.TrackingNumber
        // when the argument is empty.
        var number = string.IsNullOrWhiteSpace(trackingNumber) ? shipment?.TrackingNumber : trackingNumber;
        if (string.IsNullOrWhiteSpace(number))
            return Task.FromResult<string>(null)!;

        // The tracking number is appended directly after the base URL, so the base must end where
        // the number belongs.
        var url = PacketaDefaults.PacketaTrackingUrl + number;
        return Task.FromResult(url);
    }

    /// <summary>
    ///     Get shipment events
    /// </summary>
    /// <param name="trackingNumber">Tracking number</param>
    /// <param name="shipment">Shipment</param>
    /// <returns>List of shipment events</returns>
    public async Task<IList<ShipmentStatusEvent>> GetShipmentEventsAsync(string trackingNumber,
        Shipment? shipment = null)
    {
        // A missing shipment is logged and yields an empty list, so the tracking page shows no
        // events instead of failing.
        if (shipment == null)
        {
            await _logger.ErrorAsync("Packeta: Failed to fetch shipment events, shipment is null.");
            return [];
        }

        //search in our db 
        var packetaShipment = await _packetaShipmentRepository.Table
            .FirstOrDefaultAsync(d => d.ShipmentId == shipment.Id);

        // Events are only served for shipments the plugin has stored; unknown shipments give an
        // empty list after logging.
        if (packetaShipment == null)
        {
            await _logger.ErrorAsync(
                $"Packeta: Failed to fetch shipment events, could not find PacketaShipment with nopcommerce ShipmentID: {shipment.Id}");
            return [];
        }

        //the shipment with these parameters is already saved, return status events
        var events = await _packetaShipmentEventRepository.Table
            .Where(e => e.NopShipmentId == (packetaShipment.ShipmentId ?? shipment.Id)).OrderBy(e => e.CreatedOnUtc)
            .Select(e => new ShipmentStatusEvent
            {
                EventName = e.EventDesc,
                Status = e.StatusCode,
                Location = e.Location,
                Date = e.CreatedOnUtc,
                CountryCode = packetaShipment.Country
            }).ToListAsync();

        // Events come back oldest first, and every event carries the stored shipment's country,
        // since events hold no country of their own.
        return events;
    }

    #endregion
}
