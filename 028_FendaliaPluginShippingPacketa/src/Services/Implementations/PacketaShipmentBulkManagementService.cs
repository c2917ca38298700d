/*
 * Runs bulk admin actions over stored Packeta shipment records: paged search, lookup by id,
 * ordering courier pickups, cancelling them and printing labels as one PDF. OrderCollectionAsync
 * loads the selected records, keeps those linked to an order, groups them per order and passes
 * each group to ProcessPacketaCollectionForOrderAsync. That method checks the order, the default
 * warehouse address and the store settings, then builds a request and calls the Packeta API. Only
 * after that call succeeds does it write the pickup id, date and status onto each record in the
 * group. CancelCollectionAsync undoes this per pickup id once the API confirms. API errors and
 * rejected responses are logged, and that group is skipped while the loop continues.
 */
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.Packeta.Api.Models;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Implementations;

/// <summary>
/// Implements the generic bulk-operations contract for Packeta shipment records, so callers only
/// pass record ids and get results or side effects back.
/// </summary>
public class PacketaShipmentBulkManagementService : IBulkOperationsWithCarrierShipmentsService<PacketaShipment>
{
    private readonly IRepository<PacketaShipment> _shipmentRepository;
    private readonly IShipmentService _shipmentService;
    private readonly IWarehouseStockService _warehouseStockService;
    private readonly IOrderService _orderService;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly ISettingService _settingService;
    private readonly ILogger _logger;
    private readonly IPacketaShipmentAdminService _packetaShipmentAdminService;
    private readonly IPacketaApiService _packetaApiService;
    private readonly IWarehouseAttributeService _warehouseAttributeService;

    /// <summary>
    /// Prefix placed at the start of every log message written here, so all of this service's
    /// entries can be found by one string.
    /// </summary>
    private string _logContext = "Packeta Pickup Order";

    /// <summary>
    /// Start and end hours of the pickup window, added to midnight of the pickup date in
    /// BuildPacketaPickupRequest; with 10 and 16 the window runs from 10:00 to 16:00.
    /// </summary>
    private readonly int _shipmentCollectionInHours = 10;
    private readonly int _shipmentCollectionToHours = 16;

    public PacketaShipmentBulkManagementService(
        IRepository<PacketaShipment> shipmentRepository,
        IShipmentService shipmentService,
        IWarehouseStockService warehouseStockService,
        IOrderService orderService,
        IAddressService addressService,
        ICountryService countryService,
        ISettingService settingService,
        ILogger logger,
        IPacketaShipmentAdminService packetaShipmentAdminService,
        IPacketaApiService packetaApiService,
        IWarehouseAttributeService warehouseAttributeService)
    {
        _shipmentRepository = shipmentRepository;
        _shipmentService = shipmentService;
        _warehouseStockService = warehouseStockService;
        _orderService = orderService;
        _addressService = addressService;
        _countryService = countryService;
        _settingService = settingService;
        _logger = logger;
        _packetaShipmentAdminService = packetaShipmentAdminService;
        _packetaApiService = packetaApiService;
        _warehouseAttributeService = warehouseAttributeService;
    }

    /// <summary>
    /// Only records that already have a carrier shipment id are searchable. Filters that are set
    /// are combined with AND, and both date bounds are inclusive. The model's Page is 1-based, so
    /// Page 1 with PageSize 20 asks for page index 0, the 20 highest ids.
    /// </summary>
    public async Task<IPagedList<PacketaShipment>> SearchAsync(BaseShipmentSearchModel search)
    {
        var query = _shipmentRepository.Table
            .Where(s => !string.IsNullOrEmpty(s.CarrierShipmentId));

        if (search.FromDate.HasValue)
            query = query.Where(x => x.CreatedOnUtc >= search.FromDate.Value);

        if (search.ToDate.HasValue)
            query = query.Where(x => x.CreatedOnUtc <= search.ToDate.Value);

        if (!string.IsNullOrWhiteSpace(search.ShipmentNumber))
            query = query.Where(x => x.CarrierShipmentId.Contains(search.ShipmentNumber));

        if (!string.IsNullOrWhiteSpace(search.Receiver))
            query = query.Where(x => x.Name.Contains(search.Receiver));

        query = query.OrderByDescending(x => x.Id);

        return await query.ToPagedListAsync(search.Page - 1, search.PageSize);
    }

    /// <summary>
    /// Returns an empty list without querying when no ids are given. Ids that match no record are
    /// simply absent from the result, and the result order is not tied to the order of the input
    /// ids.
    /// </summary>
    public async Task<IList<PacketaShipment>> GetByIdsAsync(List<int> ids)
    {
        if (ids == null || ids.Count == 0)
            return new List<PacketaShipment>();

        return await _shipmentRepository.Table
            .Where(x => ids.Contains(x.Id))
            .ToListAsync();
    }

    /// <summary>
    /// Does nothing for null or empty input. Each order group gets its own pickup request, so
    /// selecting shipments from three orders leads to up to three API calls and three separate
    /// pickup ids.
    /// </summary>
    public async Task OrderCollectionAsync(List<int> ids)
    {
        if (ids == null || ids.Count == 0)
            return;

        var shipments = await GetShipmentsWithOrdersAsync(ids);
        if (!shipments.Any())
            return;

        int totalUpdatedShipments = 0;
        int totalPickupOrdersCreated = 0;

        // The null-forgiving access holds because GetShipmentsWithOrdersAsync drops records
        // without an OrderId.
        foreach (var orderGroup in shipments.GroupBy(s => s.OrderId!.Value))
        {
            var orderId = orderGroup.Key;
            var shipmentsForOrder = orderGroup.ToList();

            var updatedCount = await ProcessPacketaCollectionForOrderAsync(orderId, shipmentsForOrder);
            // A successful group always returns at least one updated record, so this counts one
            // pickup per order that the API accepted.
            if (updatedCount > 0)
            {
                totalPickupOrdersCreated++;
                totalUpdatedShipments += updatedCount;
            }
        }

        await _logger.InformationAsync(
              $"{_logContext}: dokončeno. Vytvořeno pickup objednávek: {totalPickupOrdersCreated}, " +
              $"aktualizovaných Packeta zásilek: {totalUpdatedShipments}.");
    }

    /// <summary>
    /// Cancels per pickup id rather than per shipment. Every selected record sharing a pickup id is
    /// reset together, but only if the API confirms the cancellation for that id.
    /// </summary>
    public async Task CancelCollectionAsync(List<int> ids)
    {
        if (ids == null || ids.Count == 0)
        {
            return;
        }

        // Duplicate ids are removed before the lookup.
        var selected = await GetByIdsAsync(ids.Distinct().ToList());
        if (selected == null || selected.Count == 0)
        {
            return;
        }

        // Pickup identifier is stored on Packeta shipments.
        var shipmentsWithPickup = selected
            .Where(s => !string.IsNullOrWhiteSpace(s.CarrierPickupOrderId))
            .ToList();
        // If no selected record carries a pickup id, the method logs a warning and returns without
        // calling the API.
        if (shipmentsWithPickup.Count == 0)
        {
            await _logger.WarningAsync($"{_logContext}: CancelCollection - žádná vybraná zásilka nemá CarrierPickupOrderId.");
            return;
        }

        int totalGroups = 0;
        int totalCanceledGroups = 0;
        int totalUpdatedShipments = 0;

        // Ids are trimmed before grouping, so " P1" and "P1" share one API call; grouping stays
        // case-sensitive.
        foreach (var group in shipmentsWithPickup.GroupBy(s => s.CarrierPickupOrderId!.Trim()))
        {
            var pickupId = group.Key;
            totalGroups++;

            PacketaCourierPickupCancelResult cancelResult;
            try
            {
                cancelResult = await _packetaApiService.CancelCourierPickupAsync(pickupId);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync(_logContext + ": chyba při volání cancelCourierPickup (pickupId=" + pickupId + ").", ex);
                // After an exception the records in this group keep their pickup id and status,
                // and the loop moves on to the next pickup id.
                continue;
            }

            if (cancelResult == null || cancelResult.Status != PacketaCourierPickupStatus.Ok)
            {
                await _logger.WarningAsync(
                    $"{_logContext}: zrušení svozu selhalo (pickupId={pickupId}). " +
                    $"Status={cancelResult?.Status}, Error={cancelResult?.ErrorMessage}");
                continue;
            }

            // Clearing the pickup id and date and setting the status back to DataSentToPacketa
            // lets OrderCollectionAsync order a new pickup for these records later.
            foreach (var shipment in group)
            {
                shipment.CarrierPickupOrderId = string.Empty;
                shipment.CarrierPickupOrderDateUtc = null;
                shipment.Status = PacketaPickupStatus.DataSentToPacketa;
                await _shipmentRepository.UpdateAsync(shipment);
                totalUpdatedShipments++;
            }

            totalCanceledGroups++;
            await _logger.InformationAsync(
                $"{_logContext}: svoz zrušen (pickupId={pickupId}), shipments={group.Count()}");
        }

        await _logger.InformationAsync(
            $"{_logContext}: CancelCollection dokončeno. " +
            $"pickupGroups={totalGroups}, canceled={totalCanceledGroups}, updatedShipments={totalUpdatedShipments}");
    }

    /// <summary>
    /// Returns null whenever there is nothing to print or anything fails, including exceptions,
    /// which are logged here. Callers must therefore treat null as "no file".
    /// </summary>
    public async Task<BulkFileResult> PrintLabelsAsync(List<int> shipmentIds)
    {
        try
        {
            if (shipmentIds == null || shipmentIds.Count == 0)
                return null;

            var selectedPacketaShipments = await GetByIdsAsync(shipmentIds);
            if (selectedPacketaShipments == null || selectedPacketaShipments.Count == 0)
                return null;

            // Packet ids are trimmed and compared without case, so "Z123" and " z123 " give one
            // label. Records with a blank carrier id add nothing.
            var packetIds = selectedPacketaShipments
                .Select(ps => ps.CarrierShipmentId)
                .Where(pId => !string.IsNullOrWhiteSpace(pId))
                .Select(pId => pId.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (packetIds.Count == 0)
                return null;

            PacketaLabelResult labelResult = await _packetaShipmentAdminService.GenerateLabelsByPacketIdsAsync(packetIds);
            if (labelResult == null)
                return null;

            // Even a result marked Ok is rejected when it carries no PDF bytes, so an empty file
            // is never returned.
            if (labelResult.Status != PacketaLabelStatus.Ok || labelResult.PdfBytes == null || labelResult.PdfBytes.Length == 0)
            {
                await _logger.WarningAsync(
                    $"{_logContext}: Bulk print labels failed. Status={labelResult.Status}, Error={labelResult.ErrorMessage}");
                return null;
            }

            // The name uses the UTC time down to seconds, so two prints within the same second get
            // the same file name.
            var fileName = $"Packeta-labels-{DateTime.UtcNow:yyyyMMdd-HHmmss}.pdf";

            return new BulkFileResult
            {
                Bytes = labelResult.PdfBytes,
                ContentType = "application/pdf",
                FileName = fileName
            };
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{_logContext}: Error in PrintLabelsAsync", ex);
            return null;
        }
    }

    #region Packeta: order collection helpers

    /// <summary>
    /// Creates one Packeta pickup (svoz) for given order and updates all related PacketaShipment records.
    /// Returns number of updated shipments.
    /// </summary>
    private async Task<int> ProcessPacketaCollectionForOrderAsync(
        int orderId,
        IList<PacketaShipment> shipmentsForOrder)
    {
        // 1) Order
        var order = await _orderService.GetOrderByIdAsync(orderId);
        // A missing order, an order with no items, no default warehouse, no warehouse address or
        // invalid settings each end the group early with 0. No API call is made, and the records
        // stay unchanged.
        if (order is null)
        {
            await _logger.WarningAsync($"{_logContext}: objednávka {orderId} nenalezena.");
            return 0;
        }

        // 2) Order items
        var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
        if (!orderItems.Any())
        {
            await _logger.WarningAsync($"{_logContext}: objednávka {orderId} nemá žádné položky.");
            return 0;
        }

        var itemsByProduct = orderItems
            .GroupBy(oi => oi.ProductId)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Quantity));

        // 3) Warehouse / address via helper
        var warehouse = await _warehouseAttributeService.GetDefaultWarehouseAsync();
        // An Id of zero or less is treated the same as no warehouse at all.
        if (warehouse == null || warehouse.Id <= 0)
        {
            await _logger.WarningAsync($"Packeta pickup: nepodařilo se nalézt výchozí sklad (orderId={orderId}).");
            return 0;
        }

        var warehouseInfo = WarehouseHelper.CreateFromWarehouse(warehouse);

        // Only the address is used; the second value of the returned pair is discarded.
        var (address, _) = await WarehouseHelper.GetWarehouseAddressAsync(
            _addressService,
            _countryService,
            _logger,
            warehouseInfo,
            orderId,
            _logContext);

        // No warning is logged here; the helper already receives the logger and log context.
        if (address == null)
        {
            return 0;
        }

        // 4) Packeta settings
        var settings = await GetValidPacketaSettingsAsync(order.StoreId, orderId);
        if (settings == null)
            return 0;

        // 5) PacketIds for the order (only shipments for this specific order)
        var packetIds = shipmentsForOrder
            .Select(ps => ps.CarrierShipmentId)
            .Where(pId => !string.IsNullOrWhiteSpace(pId))
            .Select(pId => pId.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // A group whose records all lack a carrier shipment id is not sent to the API, even though
        // the order itself is valid.
        if (packetIds.Count == 0)
        {
            await _logger.WarningAsync($"{_logContext}: orderId={orderId} nemá žádné CarrierShipmentId pro pickup.");
            return 0;
        }

        // 6) Build Packeta pickup request
        // Pickup window shifted by +1 day (tomorrow) with weekend/holiday handling in DateHelper.
        var pickupDate = DateHelper.GetNextWorkingDayPickupDateUtc();
        // A missing Packeta address id for the warehouse makes this call throw
        // InvalidOperationException. The exception is not caught in this method.
        var request = await BuildPacketaPickupRequest(
            order,
            warehouseInfo,
            address,
            settings,
            pickupDate,
            packetIds);

        // 7) Call Packeta API
        PacketaCourierPickupResult pickupResult;
        try
        {
            pickupResult = await _packetaApiService.CreateCourierPickupAsync(request);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{_logContext}: chyba při volání createCourierPickup pro orderId={orderId}.", ex);
            return 0;
        }

        // A response counts as success only if it is Ok and also carries a non-blank PickupId,
        // because that id is written onto every record and is later needed to cancel the pickup.
        if (pickupResult == null || pickupResult.Status != PacketaCourierPickupStatus.Ok || string.IsNullOrWhiteSpace(pickupResult.PickupId))
        {
            await _logger.WarningAsync(
                $"{_logContext}: neplatná odpověď z createCourierPickup pro orderId={orderId}. " +
                $"Status={pickupResult?.Status}, Error={pickupResult?.ErrorMessage}");
            return 0;
        }

        // 8) Update PacketaShipment records after successful API response
        int updatedCount = 0;

        // Every record in the group is updated, including any whose carrier shipment id was blank
        // and so was not among the packet ids sent. The final log therefore reports shipments and
        // packets separately.
        foreach (var psBefore in shipmentsForOrder)
        {
            psBefore.CarrierPickupOrderId = pickupResult.PickupId;
            psBefore.CarrierPickupOrderDateUtc = pickupDate;
            psBefore.Status = PacketaPickupStatus.PickupOrderCreated;

            // Each record is saved by its own UpdateAsync call. An exception partway through
            // leaves the earlier records already updated.
            await _shipmentRepository.UpdateAsync(psBefore);
            updatedCount++;
        }

        await _logger.InformationAsync(
            $"{_logContext}: úspěšně objednán svoz pro orderId={orderId}, " +
            $"pickupId={pickupResult.PickupId}, shipments={shipmentsForOrder.Count}, packets={packetIds.Count}.");

        return updatedCount;
    }

    /// <summary>
    /// Returns an empty array when no records match. Otherwise it keeps only records linked to an
    /// order, which the per-order grouping depends on.
    /// </summary>
    private async Task<IList<PacketaShipment>> GetShipmentsWithOrdersAsync(List<int> ids)
    {
        var packetaShipments = await GetByIdsAsync(ids);
        if (!packetaShipments.Any())
            return Array.Empty<PacketaShipment>();

        // keep only shipments with order
        return packetaShipments.Where(s => s.OrderId.HasValue).ToList();
    }

    /// <summary>
    /// Returns null, with a warning naming the store and order, when the API URL, the password or
    /// the shop identifier is blank. Callers skip the order on null.
    /// </summary>
    private async Task<PacketaSettings> GetValidPacketaSettingsAsync(
        int storeId,
        int orderId)
    {
        // Settings are read per store id on each call, so a bulk action that spans many orders of
        // one store loads them once per order.
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(storeId);

        if (string.IsNullOrWhiteSpace(settings.ApiUrl) ||
            string.IsNullOrWhiteSpace(settings.ApiPassword))
        {
            await _logger.WarningAsync(
                $"{_logContext}: chybí ApiUrl/ApiPassword pro storeId={storeId}. Objednávka {orderId}.");
            return null;
        }

        if (string.IsNullOrWhiteSpace(settings.ShopIdentifier))
        {
            await _logger.WarningAsync(
                $"{_logContext}: chybí CourierPickupEshop pro storeId={storeId}. Objednávka {orderId}.");
            return null;
        }

        return settings;
    }

    /// <summary>
    /// Builds the PacketaPickupRequest based on the given entities.
    /// Only uses values computed by the caller (order, warehouse, address, settings, pickupDate, packetIds).
    /// </summary>
    private async Task<PacketaCreateCourierPickupRequest> BuildPacketaPickupRequest(
        global::Nop.Core.Domain.Orders.Order order,
        WarehouseStockInfo warehouseInfo,
        Address address,
        PacketaSettings settings,
        DateTime pickupDate,
        IList<string> packetIds)
    {
        var warehouse = warehouseInfo.Warehouse;

        // AddressId is NOT stored in PacketaSettings.
        // Packeta has a specific AddressId per warehouse (stored in WarehouseAttribute).
        if (!uint.TryParse(await _warehouseAttributeService.GetPacketaAddressIdAsync(warehouse.Id), out var addressId))
            throw new InvalidOperationException($"PacketaAddressId is not configured for warehouseId={warehouse.Id}");

        // Pickup window: 10:00–16:00 on selected pickup date
        var from = pickupDate.Date.AddHours(_shipmentCollectionInHours);
        // Using only the Date part drops any time of day in pickupDate, so a pickup date of 07:45
        // or 18:30 gives the same 10:00 to 16:00 window.
        var to = pickupDate.Date.AddHours(_shipmentCollectionToHours);

        // SpecifyKind changes only the Kind flag and leaves the clock values as they are; 10:00
        // stays 10:00, it is just no longer marked as UTC.
        var dateFrom = DateTime.SpecifyKind(from, DateTimeKind.Unspecified);
        var dateTo = DateTime.SpecifyKind(to, DateTimeKind.Unspecified);

        // When the split finds no street, the whole Address1 is used as the street and the house
        // number is sent as an empty string.
        var (street, houseNumber) = AddressHelper.SplitStreetAndNumber(address.Address1);

        var request = new PacketaCreateCourierPickupRequest
        {
            Eshop = settings.ShopIdentifier,
            AddressId = addressId,
            PickupAddress = new PacketaPickupAddressModel
            {
                CompanyName = string.IsNullOrWhiteSpace(warehouse.Name) ? "Warehouse" : warehouse.Name,
                PersonName = address.FirstName,
                PersonSurname = address.LastName,
                Email = address.Email ?? "",
                Phone = address.PhoneNumber ?? "",
                Street = street ?? address.Address1 ?? "",
                HouseNumber = houseNumber ?? "",
                City = address.City ?? "",
                Zip = address.ZipPostalCode ?? ""
            },
            PickupWindow = new PacketaPickupWindowModel
            {
                From = dateFrom,
                To = dateTo
            },
            PacketIds = packetIds.ToList(),
            Note = "Pickup for order " + (order.CustomOrderNumber ?? order.Id.ToString())
        };

        // Other missing address fields are sent as empty strings, and a blank warehouse name
        // becomes "Warehouse". The note falls back to the numeric order id when the order has no
        // custom number.
        return request;
    }

    #endregion

}
