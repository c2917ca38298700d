/*
 * Manages the plugin's stored DPD shipment records: searching and loading them, printing their
 * labels through the DPD API, and ordering or cancelling DPD pickups for them. Label printing maps
 * the selected records to their nopCommerce shipments and sends the distinct tracking numbers to
 * the API in one call. Ordering a pickup groups the records by order and finds a warehouse that
 * can cover the order's quantities. It builds one pickup request from that warehouse's address and
 * the store's DPD settings, then writes the returned pickup id and a new status onto every record
 * of the group. Cancelling groups records by that stored pickup id, cancels each id at DPD and
 * clears it from the records. A failed API call is logged and skips only its own group.
 */
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.DPD.Api.DTO;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Address = Nop.Core.Domain.Common.Address;
using Country = Nop.Core.Domain.Directory.Country;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.DPD.Services.Implementations
{
    /// <summary>
    /// Serves both the DPD-specific interface and the generic carrier contract from one
    /// implementation, so both resolve to the same repository-backed logic.
    /// </summary>
    public class DPDShipmentManagementService : IDPDShipmentManagementService, ICarrierShipmentService<DPDShipment>
    {
        private readonly IRepository<DPDShipment> _shipmentRepository;
        private readonly IDPDApiService _dpdApiService;
        private readonly IShipmentService _shipmentService;
        private readonly IWarehouseStockService _warehouseStockService;
        private readonly IOrderService _orderService;
        private readonly IAddressService _addressService;
        private readonly ICountryService _countryService;
        private readonly ISettingService _settingService;
        private readonly ILogger _logger;
        /// <summary>
        /// Label passed to the warehouse helpers so their log messages name the pickup flow;
        /// nothing in this class reassigns it.
        /// </summary>
        private string _logContext = "DPD Pickup Order";

        public DPDShipmentManagementService(
            IRepository<DPDShipment> shipmentRepository,
            IDPDApiService dpdApiService,
            IShipmentService shipmentService,
            IWarehouseStockService warehouseStockService,
            IOrderService orderService,
            IAddressService addressService,
            ICountryService countryService,
            ISettingService settingService,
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
            _logger = logger;
        }

        /// <summary>
        /// Filters combine with AND: both date bounds are inclusive, while shipment number and
        /// receiver are substring matches. Results come newest first by Id. Page is 1-based here.
        /// </summary>
        public async Task<IPagedList<DPDShipment>> SearchAsync(BaseShipmentSearchModel search)
        {
            var query = _shipmentRepository.Table;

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
                query = query.Where(x => x.CarrierShipmentId.Contains(search.ShipmentNumber));
            }

            if (!string.IsNullOrWhiteSpace(search.Receiver))
            {
                query = query.Where(x => x.Name.Contains(search.Receiver));
            }

            query = query.OrderByDescending(x => x.Id);
            // The paging call takes a zero-based index, so Page = 3 with PageSize = 20 returns
            // rows 41 to 60.
            return await query.ToPagedListAsync(search.Page - 1, search.PageSize);
        }

        /// <summary>
        /// A null or empty list returns an empty result without querying. Ids that match no record
        /// are simply absent, and the result order is not tied to the order of the input ids.
        /// </summary>
        public async Task<IList<DPDShipment>> GetByIdsAsync(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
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
        /// Returns an empty array rather than null for every no-data case, including a null API
        /// result. Each step narrows the selection, and any empty step ends the call early.
        /// </summary>
        public async Task<byte[]> PrintLabelsAsync(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return Array.Empty<byte>();

            var shipments = await GetByIdsAsync(ids);
            if (!shipments.Any())
                return Array.Empty<byte>();

            // Only records linked to a nopCommerce shipment can yield a tracking number; Distinct
            // avoids loading the same shipment twice when several records point to it.
            var shipmentIds = shipments
                .Where(s => s.ShipmentId.HasValue)
                .Select(s => s.ShipmentId.Value)
                .Distinct()
                .ToArray();

            if (!shipmentIds.Any())
                return Array.Empty<byte>();

            var nopShipments = await _shipmentService.GetShipmentsByIdsAsync(shipmentIds);
            if (!nopShipments.Any())
                return Array.Empty<byte>();

            // DPD: labels are generated from tracking numbers, not Nop shipment ids.
            var trackingNumbers = nopShipments
                .Select(s => s.TrackingNumber)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Distinct()
                .ToList();

            // Blank tracking numbers are dropped and duplicates removed earlier, so each label is
            // requested once; with none left there is nothing to send.
            if (!trackingNumbers.Any())
                return Array.Empty<byte>();

            return await _dpdApiService.GenerateMultiplePdfLabelsAsync(trackingNumbers)
                   ?? Array.Empty<byte>();
        }
        /// <summary>
        /// Sends at most one pickup request per order. Records without an OrderId are dropped
        /// before grouping and are never counted.
        /// </summary>
        public async Task OrderPickupAsync(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return;

            // 1) Načteme zásilky a ponecháme jen ty s OrderId
            var shipments = await GetShipmentsWithOrdersAsync(ids);
            if (!shipments.Any())
                return;

            int totalUpdatedShipments = 0;
            int totalPickupOrdersCreated = 0;

            // 2) Group by OrderId
            foreach (var group in shipments.GroupBy(s => s.OrderId!.Value))
            {
                
                var orderId = group.Key;
                var shipmentsForOrder = group.ToList();

                // The result is the number of records updated for that order; 0 means the order
                // was skipped for any reason, and it adds nothing to either counter.
                var created = await ProcessCollectionForOrderAsync(orderId, shipmentsForOrder);
                if (created > 0)
                {
                    // Example: two orders with 3 and 1 records that both succeed give 2 pickup
                    // orders and 4 updated records.
                    totalPickupOrdersCreated++;
                    totalUpdatedShipments += created;
                }
            }

            // Written even when nothing was created, so a run with no effect still leaves a
            // summary.
            await _logger.InformationAsync(
                $"DPD pickup: dokončeno. Vytvořeno pickup objednávek: {totalPickupOrdersCreated}, " +
                $"aktualizovaných DPD zásilek: {totalUpdatedShipments}.");
        }
        /// <summary>
        /// Works only on records that already carry a pickup id. Several records can share one id,
        /// because a pickup is ordered per order, so one cancel call covers the whole group.
        /// </summary>
        public async Task CancelPickupAsync(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return;

            var shipments = await GetByIdsAsync(ids);
            if (!shipments.Any())
                return;

            // Bereme jen zásilky, které už mají CarrierPickupOrderId
            var withPickup = shipments
                .Where(s => !string.IsNullOrWhiteSpace(s.CarrierPickupOrderId))
                .ToList();

            if (!withPickup.Any())
            {
                await _logger.InformationAsync("DPD cancel pickup: žádná z vybraných zásilek nemá CarrierPickupOrderId.");
                return;
            }

            int totalCanceledPickupOrders = 0;
            int totalUpdatedShipments = 0;

            // Stažení může obsahovat více zásilek u stejného pickupu -> grupujeme podle CarrierPickupOrderId
            foreach (var group in withPickup.GroupBy(s => s.CarrierPickupOrderId))
            {
                var pickupOrderIdRaw = group.Key;
                if (string.IsNullOrWhiteSpace(pickupOrderIdRaw))
                    continue;

                // Ids are stored as response.Id.ToString(), so they must parse back to a positive
                // long. Other values are logged and their records left untouched.
                if (!long.TryParse(pickupOrderIdRaw, out var pickupOrderId) || pickupOrderId <= 0)
                {
                    await _logger.WarningAsync(
                        $"DPD cancel pickup: neplatné CarrierPickupOrderId='{pickupOrderIdRaw}' (zásilek: {group.Count()}).");
                    continue;
                }

                try
                {
                    // Records are changed only after this call returns without throwing; if it
                    // throws, the catch logs the error and the loop moves on to the next pickup
                    // id.
                    await _dpdApiService.CancelPickupOrderAsync(pickupOrderId);

                    foreach (var s in group)
                    {
                        s.CarrierPickupOrderId = string.Empty;

                        // Navrátíme status zpět na stav, kdy už je svoz "vytvořený DPD", ale bez pickup objednávky.
                        if (s.Status == PickupPointStatus.PickupOrderCreated)
                        {
                            // Only PickupOrderCreated is rolled back to OrderCreatedByDPD; a
                            // record in any other status keeps it and only loses its pickup id.
                            s.Status = PickupPointStatus.OrderCreatedByDPD;
                        }

                        await _shipmentRepository.UpdateAsync(s);
                        totalUpdatedShipments++;
                    }

                    // Counted only after every record of the group has been saved.
                    totalCanceledPickupOrders++;

                    await _logger.InformationAsync(
                        $"DPD cancel pickup: úspěšně zrušen pickupOrderId={pickupOrderId} pro {group.Count()} zásilek.");
                }
                catch (Exception ex)
                {
                    await _logger.ErrorAsync(
                        $"DPD cancel pickup: chyba při rušení pickupOrderId={pickupOrderIdRaw} (zásilek: {group.Count()}).", ex);
                    continue;
                }
            }

            await _logger.InformationAsync(
                $"DPD cancel pickup: dokončeno. Zrušených pickup objednávek: {totalCanceledPickupOrders}, " +
                $"aktualizovaných zásilek: {totalUpdatedShipments}.");
        }

        /// <summary>
        /// Vybere pro zpracování pouze zásilky vázané na objednávku (OrderId je nenull).
        /// </summary>
        private async Task<IList<DPDShipment>> GetShipmentsWithOrdersAsync(List<int> ids)
        {
            var allShipments = await GetByIdsAsync(ids);
            if (!allShipments.Any())
                return Array.Empty<DPDShipment>();

            // This filter guarantees OrderId has a value when OrderPickupAsync groups with
            // OrderId!.Value.
            return allShipments.Where(s => s.OrderId != null).ToList();
        }

        /// <summary>
        /// Načte platná DPD nastavení pro daný store a ověří DSW.
        /// </summary>
        private async Task<DPDSettings?> GetValidDpdSettingsAsync(int storeId, int orderId)
        {
            // Settings are loaded for the order's store, so orders from different stores can use
            // different DPD client numbers.
            var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeId);

            // ClientNumber is sent as the Dsw customer reference in the request and is the only
            // setting checked here; null tells the caller to skip the order.
            if (string.IsNullOrWhiteSpace(dpdSettings.ClientNumber))
            {
                await _logger.WarningAsync(
                    $"DPD pickup: chybí ClientNumber/DSW v nastavení pro storeId={storeId}. Objednávka {orderId}.");
                return null;
            }

            return dpdSettings;
        }
        /// <summary>
        /// Describes the pickup as an arbitrary address built from the warehouse's stored address,
        /// with contact details taken from the same address record.
        /// </summary>
        private DPDCreatePickupOrderRequest BuildPickupOrderRequest(
            Order order,
            WarehouseStockInfo warehouseInfo,
            Address address,
            Country? country,
            DPDSettings dpdSettings)
        {
            var warehouse = warehouseInfo.Warehouse;

            // Uses the current UTC calendar day, so close to midnight it can differ from the local
            // date.
            var date = DateTime.UtcNow.Date.ToString("yyyy-MM-dd");
            // Address1 is split into the separate street and house-number fields the request
            // expects.
            var (street, houseNumber) = AddressHelper.SplitStreetAndNumber(address.Address1);

            var arbitrary = new DPDPickupArbitraryAddress
            {
                Info = new DPDPickupAddressInfo
                {
                    Name1 = string.IsNullOrWhiteSpace(warehouse.Name) ? "Warehouse" : warehouse.Name,
                    Name2 = null,
                    Contact = new DPDPickupContact
                    {
                        Person = $"{address.FirstName} {address.LastName}".Trim(),
                        Phone = address.PhoneNumber,
                        Email = address.Email
                    }
                },
                Address = new DPDPickupAddress
                {
                    Street = street,
                    HouseNumber = houseNumber,
                    PostalCode = address.ZipPostalCode,
                    City = address.City,
                    Country = new DPDPickupCountry
                    {
                        IsoAlpha3 = country?.ThreeLetterIsoCode
                    }
                }
            };

            // Example: an order with CustomOrderNumber "A-15" gets the note "Pickup for order
            // A-15"; when that number is null, the numeric order Id is used instead.
            return new DPDCreatePickupOrderRequest
            {
                Customer = new DPDPickupCustomerRef
                {
                    Dsw = dpdSettings.ClientNumber
                },
                ArbitraryAddress = arbitrary,
                Date = date,
                Note = $"Pickup for order {order.CustomOrderNumber ?? order.Id.ToString()}"
            };
        }

        /// <summary>
        /// Zpracuje svoz DPD pro jednu objednávku:
        /// všechny zásilky objednávky se svážejí ze společného skladu
        /// -> postačuje jeden POST /pickup-orders.
        /// 
        /// Vrací počet aktualizovaných DPD zásilek (0 = nevytváříme svoz, např. různé sklady).
        /// </summary>
        private async Task<int> ProcessCollectionForOrderAsync(
            int orderId,
            IList<DPDShipment> shipmentsForOrder)
        {
            // 1) Naload objednávky a položek
            var order = await _orderService.GetOrderByIdAsync(orderId);
            // Each early return of 0 leaves the order's records unchanged and lets
            // OrderPickupAsync go on to the next order.
            if (order == null)
            {
                await _logger.WarningAsync($"DPD pickup: objednávka {orderId} nenalezena.");
                return 0;
            }

            // Quantities from all items with the same product are summed, so two lines of product
            // 7 with quantities 2 and 3 request 5.
            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
            if (!orderItems.Any())
            {
                await _logger.WarningAsync($"DPD pickup: objednávka {orderId} nemá žádné položky.");
                return 0;
            }

            // 2) Soubor productId -> quantity
            var requestedQuantities = orderItems
                .GroupBy(oi => oi.ProductId)
                .ToDictionary(g => g.Key, g => g.Sum(x => x.Quantity));

            // 3) Najdi společný sklad (BATCH)
            var warehouseInfo = await WarehouseHelper.FindCommonWarehouseForOrderAsync(
                _warehouseStockService,
                _logger,
                orderId,
                requestedQuantities,
                _logContext);

            // Null means no single warehouse was found for the whole order, so no pickup is
            // requested.
            if (warehouseInfo == null)
                return 0;

            // 4) Adresa skladu
            var (address, country) = await WarehouseHelper.GetWarehouseAddressAsync(
                _addressService,
                _countryService,
                _logger,
                warehouseInfo,
                orderId,
                _logContext);
            // Without a warehouse address there is nothing to send as the pickup location.
            if (address == null)
                return 0;

            // 5) DPD nastavení
            var dpdSettings = await GetValidDpdSettingsAsync(order.StoreId, orderId);
            if (dpdSettings == null)
                return 0;

            // 6) Request pro svoz
            var request = BuildPickupOrderRequest(order, warehouseInfo, address, country, dpdSettings);

            IList<DPDCreatePickupOrderResponseItem>? responseItems;
            try
            {
                // Only exceptions from the API call are caught here; they become 0 so one failing
                // order does not stop the batch.
                responseItems = await _dpdApiService
                    .CreatePickupOrdersAsync(new List<DPDCreatePickupOrderRequest> { request });
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync(
                    $"DPD pickup: chyba při volání /pickup-orders pro orderId={orderId}.", ex);
                return 0;
            }
              
            // Exactly one request is sent, so only the first response item is read. A missing item
            // or a non-positive Id counts as failure, and no record is changed.
            var response = responseItems?.FirstOrDefault();

            if (response == null || response.Id <= 0)
            {
                await _logger.WarningAsync(
                    $"DPD pickup: neplatná odpověď z /pickup-orders pro orderId={orderId}.");
                return 0;
            }

            // 7) Aktualizace všech zásilek v kolekci
            int updatedCount = 0;

            // Every record of the order gets the same pickup id, which is what lets
            // CancelPickupAsync group them back together.
            foreach (var s in shipmentsForOrder)
            {
                s.Status = PickupPointStatus.PickupOrderCreated;

                // DPD pickupOrder identifikátor → carrier-pickup-order-id
                s.CarrierPickupOrderId = response.Id.ToString();

                await _shipmentRepository.UpdateAsync(s);
                updatedCount++;
            }

            await _logger.InformationAsync(
                $"DPD pickup: úspěšně objednán svoz pro orderId={orderId}, " +
                $"pickupOrderId={response.Id}, shipments={shipmentsForOrder.Count}.");

            // Equals shipmentsForOrder.Count once all saves succeed.
            return updatedCount;
        }
    }
}
