/*
 * Runs bulk actions over stored DPD shipment records: searching and paging them, printing their
 * labels as one PDF, and ordering or cancelling a DPD pickup (collection) for a selection. Each
 * bulk action starts by loading the selected records by id through GetByIdsAsync and stops
 * quietly, returning null or nothing, when a step leaves nothing to work on. Label printing
 * follows each record's ShipmentId to the store shipment, takes its tracking number and asks the
 * DPD API for one combined PDF. Ordering a pickup books a single DPD pickup for all eligible
 * records and writes its id, date and status onto each of them. Cancelling reverses that for every
 * distinct pickup id, counting cancelled and failed pickups separately.
 */
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.DPD.Api.DTO;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.DPD.Services.Implementations;

/// <summary>
/// Implements the shared bulk-operations contract for DPD shipments, so callers use the same entry
/// points as for other carriers; every method reads and writes DPDShipment rows through the one
/// repository.
/// </summary>
public class DPDShipmentBulkManagementService : IBulkOperationsWithCarrierShipmentsService<DPDShipment>
{
    private readonly IRepository<DPDShipment> _shipmentRepository;
    private readonly IDPDApiService _dpdApiService;
    private readonly IShipmentService _shipmentService;
    private readonly IWarehouseStockService _warehouseStockService;
    private readonly IOrderService _orderService;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly ISettingService _settingService;
    private readonly IWarehouseAttributeService _warehouseAttributeService;
    private readonly ILogger _logger;
    private string _logContext = "DPD Pickup Order";

    /// <summary>
    /// All dependencies are injected; the constructor only stores them and does no work.
    /// </summary>
    public DPDShipmentBulkManagementService(
        IRepository<DPDShipment> shipmentRepository,
        IDPDApiService dpdApiService,
        IShipmentService shipmentService,
        IWarehouseStockService warehouseStockService,
        IOrderService orderService,
        IAddressService addressService,
        ICountryService countryService,
        ISettingService settingService,
        IWarehouseAttributeService warehouseAttributeService,
        ILogger logger)
    {
        _shipmentRepository = shipmentRepository;
        _dpdApiService = dpdApiService;
        _shipmentService = shipmentService;
        _warehouseStockService = warehouseStockService;
        _orderService = orderService;
        _addressService = addressService;
        _countryService = countryService;
        _settingService = settingService;
        _warehouseAttributeService = warehouseAttributeService;
        _logger = logger;
    }

    /// <summary>
    /// Only records that already have a carrier shipment id are searchable; the optional filters
    /// then narrow the query one by one before it is paged.
    /// </summary>
    public async Task<IPagedList<DPDShipment>> SearchAsync(BaseShipmentSearchModel search)
    {
        var query = _shipmentRepository.Table
            .Where(s => !string.IsNullOrEmpty(s.CarrierShipmentId))
            .AsQueryable();

        // Both date bounds are inclusive and compare against CreatedOnUtc, so they are expected in
        // UTC.
        if (search.FromDate.HasValue)
        {
            query = query.Where(x => x.CreatedOnUtc >= search.FromDate.Value);
        }

        if (search.ToDate.HasValue)
        {
            query = query.Where(x => x.CreatedOnUtc <= search.ToDate.Value);
        }

        if (!string.IsNullOrWhiteSpace(search.ShipmentNumber))
        {
            // A substring match, so searching for part of a DPD shipment number finds every record
            // whose number contains it.
            query = query.Where(x => x.CarrierShipmentId.Contains(search.ShipmentNumber));
        }

        if (!string.IsNullOrWhiteSpace(search.Receiver))
        {
            query = query.Where(x => x.Name.Contains(search.Receiver));
        }

        // Highest Id first, so the newest records appear on the first page.
        query = query.OrderByDescending(x => x.Id);

        // The search model's page is one-based while the paged list expects a zero-based index, so
        // Page 1 becomes index 0 and Page 3 becomes index 2.
        return await query.ToPagedListAsync(search.Page - 1, search.PageSize);
    }

    /// <summary>
    /// Ids with no matching row are simply absent from the result, and the order of the result is
    /// whatever the database returns, not the order of the input list.
    /// </summary>
    public async Task<IList<DPDShipment>> GetByIdsAsync(List<int> ids)
    {
        if (ids is null || ids.Count == 0)
            return new List<DPDShipment>();

        return await _shipmentRepository.Table
            .Where(x => ids.Contains(x.Id))
            .ToListAsync();
    }

    public async Task InsertAsync(DPDShipment entity)
    {
        await _shipmentRepository.InsertAsync(entity);
    }

    public async Task UpdateAsync(DPDShipment entity)
    {
        await _shipmentRepository.UpdateAsync(entity);
    }

    /// <summary>
    /// Returns null in every case where no PDF can be made: no ids, no records found, no linked
    /// store shipments, no tracking numbers, or an empty API response; callers must treat null as
    /// nothing to download.
    /// </summary>
    public async Task<BulkFileResult> PrintLabelsAsync(List<int> ids)
    {
        if (ids is null || ids.Count == 0)
            return null;

        var shipments = await GetByIdsAsync(ids);
        if (!shipments.Any())
            return null;

        // Several DPD records may point at the same store shipment, so the ids are de-duplicated
        // before the lookup; records with no ShipmentId are dropped here.
        var shipmentIds = shipments
            .Where(s => s.ShipmentId.HasValue)
            .Select(s => s.ShipmentId.Value)
            .Distinct()
            .ToArray();

        if (!shipmentIds.Any())
            return null;

        var nopShipments = await _shipmentService.GetShipmentsByIdsAsync(shipmentIds);
        if (!nopShipments.Any())
            return null;

        // Blank tracking numbers are skipped and duplicates are removed, so each label is
        // requested only once.
        var trackingNumbers = nopShipments
            .Select(s => s.TrackingNumber)
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .Distinct()
            .ToList();

        if (!trackingNumbers.Any())
            return null;

        // All labels come back from one API call as a single PDF document.
        var bytes = await _dpdApiService.GenerateMultiplePdfLabelsAsync(trackingNumbers);
        if (bytes is null || bytes.Length == 0)
            return null;

        // The timestamp is in UTC, formatted to the second, so two exports in the same second get
        // the same file name.
        var fileName = $"DPD-labels-{DateTime.UtcNow:yyyyMMdd-HHmmss}.pdf";

        return new BulkFileResult
        {
            Bytes = bytes,
            ContentType = "application/pdf",
            FileName = fileName
        };
    }

    /// <summary>
    /// Only records that have an order and no pickup yet are sent on, and all of them share one
    /// pickup order.
    /// </summary>
    public async Task OrderCollectionAsync(List<int> ids)
    {
        if (ids is null || ids.Count == 0)
            return;

        var shipments = await GetShipmentsWithOrdersAsync(ids);
        if (!shipments.Any())
            return;

        var candidates = shipments
            .Where(s => string.IsNullOrWhiteSpace(s.CarrierPickupOrderId))
            .ToList();

        // This counts every selected id that did not come back as a record with an order, so ids
        // with no matching row are counted here too; for 5 ids where 4 rows exist and 3 have an
        // order, it is 2.
        var skippedNoOrder = ids.Count - shipments.Count;
        // Records that already carry a pickup id are left alone, so running the action twice does
        // not book a second pickup for them.
        var skippedAlreadyHasPickup = shipments.Count - candidates.Count;

        if (!candidates.Any())
        {
            await _logger.InformationAsync(
                $"DPD pickup: žádná způsobilá zásilka pro objednání svozu. " +
                $"Vybráno={ids.Count}, bez OrderId={skippedNoOrder}, již má CarrierPickupOrderId={skippedAlreadyHasPickup}.");
            return;
        }

        var updatedCount = await ProcessSingleCollectionForShipmentsAsync(candidates);

        await _logger.InformationAsync(
            $"DPD pickup: dokončeno. Vytvořena pickup objednávka: {(updatedCount > 0 ? 1 : 0)}, " +
            $"aktualizovaných DPD zásilek: {updatedCount}. " +
            $"Vybráno={ids.Count}, bez OrderId={skippedNoOrder}, již mělo CarrierPickupOrderId={skippedAlreadyHasPickup}.");
    }

    /// <summary>
    /// Cancels every distinct pickup referenced by the selection and clears that pickup from all
    /// stored records that carry it, including records that were not selected.
    /// </summary>
    public async Task CancelCollectionAsync(List<int> ids)
    {
        if (ids is null || ids.Count == 0)
            return;

        var shipments = await GetByIdsAsync(ids);
        if (!shipments.Any())
            return;

        var pickupOrderIds = shipments
            .Select(s => s.CarrierPickupOrderId?.Trim())
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct()
            .ToList();

        if (!pickupOrderIds.Any())
        {
            await _logger.InformationAsync(
                $"DPD cancel pickup: žádná z vybraných zásilek nemá CarrierPickupOrderId. Vybráno={ids.Count}.");
            return;
        }

        var validPickupOrderIds = new List<int>();
        var invalidPickupIds = new List<string>();

        foreach (var pickupOrderIdRaw in pickupOrderIds)
        {
            // Only positive integers are sent to the API; zero, negative or non-numeric values are
            // collected separately and only reported in the logs.
            if (int.TryParse(pickupOrderIdRaw, out var pickupOrderIdParsed) && pickupOrderIdParsed > 0)
            {
                validPickupOrderIds.Add(pickupOrderIdParsed);
            }
            else
            {
                invalidPickupIds.Add(pickupOrderIdRaw);
            }
        }

        if (!validPickupOrderIds.Any())
        {
            await _logger.WarningAsync(
                $"DPD cancel pickup: nalezeny pouze neplatné CarrierPickupOrderId. " +
                $"Vybráno={ids.Count}, neplatné={string.Join(", ", invalidPickupIds.Distinct())}.");
            return;
        }

        var totalCanceledPickupOrders = 0;
        var totalUpdatedShipments = 0;
        var totalFailedPickupOrders = 0;

        // Each pickup is handled inside its own try block, so one failing cancellation is counted
        // and logged and the loop moves on to the next pickup.
        foreach (var pickupOrderId in validPickupOrderIds.Distinct())
        {
            try
            {
                var response = await _dpdApiService.CancelPickupOrderAsync(pickupOrderId);
                // A missing response or a non-positive PickupId counts as a failure, and the
                // stored records keep their pickup id.
                if (response is null || response.PickupId <= 0)
                {
                    await _logger.WarningAsync(
                        $"DPD cancel pickup: API vrátilo success, ale response je null/bez pickupId. pickupOrderId={pickupOrderId}.");
                    totalFailedPickupOrders++;
                    continue;
                }

                // The database is changed only when the API confirms the same pickup id that was
                // sent; on a mismatch the records stay as they are.
                if (response.PickupId != pickupOrderId)
                {
                    await _logger.WarningAsync(
                        $"DPD cancel pickup: response pickupId ({response.PickupId}) se neshoduje s rušeným pickupOrderId ({pickupOrderId}). " +
                        $"Z bezpečnostních důvodů DB update neproběhne.");
                    totalFailedPickupOrders++;
                    continue;
                }

                var pickupIdString = pickupOrderId.ToString();

                // The lookup uses the string form of the parsed number, so a stored value with
                // surrounding spaces or leading zeros would not match it.
                var allShipmentsWithThisPickup = await _shipmentRepository.Table
                    .Where(s => s.CarrierPickupOrderId == pickupIdString)
                    .ToListAsync();

                // If no row still references the pickup, the cancellation at DPD still counts as
                // successful.
                if (!allShipmentsWithThisPickup.Any())
                {
                    await _logger.InformationAsync(
                        $"DPD cancel pickup: pickupOrderId={pickupOrderId} zrušen, ale v DB už není žádná zásilka s CarrierPickupOrderId={pickupIdString}.");
                    totalCanceledPickupOrders++;
                    continue;
                }

                foreach (var shipment in allShipmentsWithThisPickup)
                {
                    shipment.CarrierPickupOrderId = string.Empty;
                    shipment.CarrierPickupOrderDateUtc = null;

                    // Only records still in the pickup-created state go back to the state before a
                    // pickup was ordered; any other status is kept.
                    if (shipment.Status == PickupPointStatus.PickupOrderCreated)
                    {
                        shipment.Status = PickupPointStatus.OrderCreatedByDPD;
                    }

                    // Each record is saved on its own, so if an exception occurs part way through,
                    // the records already saved stay changed.
                    await _shipmentRepository.UpdateAsync(shipment, true);
                    totalUpdatedShipments++;
                }

                totalCanceledPickupOrders++;

                await _logger.InformationAsync(
                    $"DPD cancel pickup: úspěšně zrušen pickupOrderId={pickupOrderId}. " +
                    $"Aktualizováno zásilek v DB: {allShipmentsWithThisPickup.Count}.");
            }
            catch (Exception ex)
            {
                totalFailedPickupOrders++;

                await _logger.ErrorAsync(
                    $"DPD cancel pickup: chyba při rušení pickupOrderId={pickupOrderId}.",
                    ex);
            }
        }

        await _logger.InformationAsync(
            $"DPD cancel pickup: dokončeno. Zrušených pickup objednávek: {totalCanceledPickupOrders}, " +
            $"neúspěšných: {totalFailedPickupOrders}, aktualizovaných zásilek: {totalUpdatedShipments}. " +
            $"Vybráno={ids.Count}, neplatné pickupId={invalidPickupIds.Distinct().Count()}.");
    }

    /// <summary>
    /// Books one DPD pickup for the whole list and stamps its id, date and status on every record;
    /// returns how many records were updated, or 0 if any step fails before the API returns a valid
    /// pickup id.
    /// </summary>
    private async Task<int> ProcessSingleCollectionForShipmentsAsync(IList<DPDShipment> shipments)
    {
        if (shipments is null || shipments.Count == 0)
            return 0;

        // Callers pass only records with an OrderId, so the first one is safe to use; its order
        // supplies the store whose settings are used and the number written in the pickup note.
        var referenceOrderId = shipments.First().OrderId!.Value;
        var order = await _orderService.GetOrderByIdAsync(referenceOrderId);

        if (order is null)
        {
            await _logger.WarningAsync($"DPD pickup: referenční objednávka {referenceOrderId} nenalezena.");
            return 0;
        }

        var dpdAccounts = await _dpdApiService.GetDpdAccountsAsync();
        if (dpdAccounts is null || dpdAccounts.Count == 0)
        {
            await _logger.ErrorAsync(
                $"DPD pickup: Nenalezl se validní dpd účet s adresami. Chyba při volání /pickup-orders (referenceOrderId={referenceOrderId}).");
            return 0;
        }

        // Only the first account's address id is used; zero is taken to mean no usable address.
        var dpdAddressId = dpdAccounts
            .Select(a => a.it4emId)
            .FirstOrDefault();

        if (dpdAddressId == 0)
        {
            await _logger.ErrorAsync(
                $"DPD pickup: Nenalezla se dpd AddressId. Chyba při volání /pickup-orders (referenceOrderId={referenceOrderId}).");
            return 0;
        }

        var settings = await GetValidDpdSettingsAsync(order.StoreId, referenceOrderId);
        if (settings is null)
            return 0;

        // The pickup date is the next working day; it is stored as UTC on the records but sent to
        // DPD as a local calendar date such as "yyyy-MM-dd".
        var pickupDate = DateHelper.GetNextWorkingDayPickupDateUtc();
        var pickupDateLocal = pickupDate.ToLocalTime().ToString("yyyy-MM-dd");

        var request = BuildPickupOrderRequest(order, dpdAddressId, pickupDateLocal, settings);

        IList<DPDCreatePickupOrderResponseItem> responseItems;
        try
        {
            // The API accepts a list of requests; exactly one is sent and only the first response
            // item is read.
            responseItems = await _dpdApiService.CreatePickupOrdersAsync(new List<DPDCreatePickupOrderRequest> { request });
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync(
                $"DPD pickup: chyba při volání /pickup-orders (referenceOrderId={referenceOrderId}).",
                ex);
            return 0;
        }

        var response = responseItems?.FirstOrDefault();
        // A missing response or a non-positive pickup id means no records are changed.
        if (response is null || response.Id <= 0)
        {
            await _logger.WarningAsync(
                $"DPD pickup: neplatná odpověď z /pickup-orders (referenceOrderId={referenceOrderId}).");
            return 0;
        }

        var updatedCount = 0;

        // Records are updated only after DPD has returned a valid pickup id, so a failed booking
        // leaves them eligible to be tried again.
        foreach (var shipment in shipments)
        {
            shipment.Status = PickupPointStatus.PickupOrderCreated;
            shipment.CarrierPickupOrderId = response.Id.ToString();
            shipment.CarrierPickupOrderDateUtc = pickupDate;

            await _shipmentRepository.UpdateAsync(shipment, true);
            updatedCount++;
        }

        await _logger.InformationAsync(
            $"DPD pickup: úspěšně objednán svoz (pickupOrderId={response.Id}). " +
            $"Přiřazen na {shipments.Count} zásilek. referenceOrderId={referenceOrderId}.");

        return updatedCount;
    }

    /// <summary>
    /// Drops records without an OrderId, because a pickup request needs an order to take its store
    /// and note from.
    /// </summary>
    private async Task<IList<DPDShipment>> GetShipmentsWithOrdersAsync(List<int> ids)
    {
        var shipments = await GetByIdsAsync(ids);
        if (!shipments.Any())
            return [];

        return shipments
            .Where(s => s.OrderId.HasValue)
            .ToList();
    }

    /// <summary>
    /// Loads the DPD settings for the order's store and returns null, after logging a warning, when
    /// the client number is blank, which makes the caller stop without booking.
    /// </summary>
    private async Task<DPDSettings> GetValidDpdSettingsAsync(int storeId, int orderId)
    {
        var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeId);

        if (string.IsNullOrWhiteSpace(dpdSettings.ClientNumber))
        {
            await _logger.WarningAsync(
                $"DPD pickup: chybí ClientNumber/DSW v nastavení pro storeId={storeId}. Objednávka {orderId}.");
            return null;
        }

        return dpdSettings;
    }

    /// <summary>
    /// The request carries only the DPD address id, the pickup date and a note; the settings
    /// parameter is accepted but is not read here.
    /// </summary>
    private DPDCreatePickupOrderRequest BuildPickupOrderRequest(
       Order order,
       int addressID,
       string pickupDate,
       DPDSettings dpdSettings)
    {
        return new DPDCreatePickupOrderRequest
        {
            CustomerAddress = new DPDPickupCustomerAddressRef
            {
                It4emId = addressID
            },
            Date = pickupDate,
            Note = $"Pickup for order {order.CustomOrderNumber ?? order.Id.ToString()}"
        };
    }
}
