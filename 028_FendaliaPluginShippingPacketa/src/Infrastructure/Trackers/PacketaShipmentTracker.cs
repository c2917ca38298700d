/*
 * Serves tracking data for Packeta shipments. GetUrlAsync builds a public tracking link from a
 * tracking number. GetShipmentEventsAsync first finds the PacketaShipment row linked to the
 * nopCommerce shipment's Id, then returns that shipment's stored events, oldest first. Neither
 * method calls Packeta; both work only from their inputs and the database.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Shipping.Tracking;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Trackers;

public class PacketaShipmentTracker : IShipmentTracker
{
    #region Fields

    #region Repositories

    private readonly IRepository<PacketaShipmentEvent> _packetaShipmentEventRepository;
    private readonly IRepository<PacketaShipment> _packetaShipmentRepository;

    #endregion

    #region Services

    private readonly ILogger _logger;

    #endregion

    #endregion

    #region Constructor

    public PacketaShipmentTracker(IRepository<PacketaShipmentEvent> packetaShipmentEventRepository,
        IRepository<PacketaShipment> packetaShipmentRepository, ILogger logger)
    {
        _packetaShipmentEventRepository = packetaShipmentEventRepository;
        _packetaShipmentRepository = packetaShipmentRepository;
        _logger = logger;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the Packeta tracking URL for the shipment
    /// </summary>
    /// <param name="trackingNumber">The tracking number</param>
    /// <param name="shipment">The nopCommerce shipment</param>
    /// <returns>Packeta tracking URL</returns>
    public Task<string> GetUrlAsync(string trackingNumber, Shipment shipment = null)
    {
        // The URL is built from the trackingNumber argument, falling back to
        // shipment.TrackingNumber when the argument is empty.
        var number = string.IsNullOrWhiteSpace(trackingNumber) ? shipment?.TrackingNumber : trackingNumber;
        // The argument and the shipment's number are both blank, or no shipment was given, so null
        // is returned rather than a bare base URL.
        if (string.IsNullOrWhiteSpace(number))
            return Task.FromResult<string>(null);

        // The number is appended as-is, without URL encoding; for example, "Z123" yields the
        // tracking URL ending in Z123.
        return Task.FromResult(PacketaDefaults.PacketaTrackingUrl + number);
    }

    /// <summary>
    /// Gets shipment events from PacketaShipmentEvent
    /// </summary>
    /// <param name="trackingNumber">The tracking number</param>
    /// <param name="shipment">The nopCommerce shipment</param>
    /// <returns> ShipmentStatusEvent from Packeta.ShipmentEvent </returns>
    public async Task<IList<ShipmentStatusEvent>> GetShipmentEventsAsync(string trackingNumber, Shipment shipment = null)
    {
        // With no shipment there is no Id to look up, so the failure is logged and an empty list
        // is returned instead of throwing.
        if (shipment is null)
        {
            await _logger.ErrorAsync($"Packeta: Failed to fetch shipment events, shipment is null.");
            return new List<ShipmentStatusEvent>();
        }
        var packetaShipment = await _packetaShipmentRepository.Table.Where(d => d.ShipmentId == shipment.Id)
            .FirstOrDefaultAsync();

        // A shipment with no Packeta row is logged as an error and yields an empty list.
        if (packetaShipment is null)
        {
            await _logger.ErrorAsync(
                $"Packeta: Failed to fetch shipment events, could not find PacketaShipment with nopcommerce ShipmentID: {shipment.Id}");
            return new List<ShipmentStatusEvent>();
        }

        // The row was matched on ShipmentId == shipment.Id, so both sides of the ?? give the same
        // Id. Every event takes its CountryCode from the Packeta shipment.
        return await _packetaShipmentEventRepository.Table.Where(e =>
                e.NopShipmentId == (packetaShipment.ShipmentId ?? shipment.Id))
            .OrderBy(e => e.CreatedOnUtc)
            .Select(e => new ShipmentStatusEvent
            {
                EventName = e.EventDesc,
                Status = e.StatusCode,
                Location = e.Location,
                Date = e.CreatedOnUtc,
                CountryCode = packetaShipment.Country
            }).ToListAsync();

    }

    #endregion
}
