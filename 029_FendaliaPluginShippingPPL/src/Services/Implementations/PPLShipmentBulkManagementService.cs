/*
 * Runs bulk admin operations over stored PPL shipment rows: paged search, loading by id, creating
 * PPL pickup (collection) orders, cancelling them, and printing labels as one PDF or a ZIP of
 * PDFs. Collection takes the selected ids, keeps rows that have an order and a carrier shipment id
 * but no pickup id, groups them by order, and sends one batch request per order. Each request uses
 * the order store's PPL settings and the default warehouse address as sender. The returned batch
 * id is saved on every row of that order. CarrierPickupOrderId is the shared state: collection
 * only picks rows where it is blank, cancellation only acts where it is set and clears it, so a
 * cancelled row can be collected again.
 */
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.PPL.Api.DTOs;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using System.IO.Compression;

namespace Fendalia.Plugin.Shipping.PPL.Services.Implementations
{
    /// <summary>
    /// Svoz zásilek PPL
    /// </summary>
    public class PPLShipmentBulkManagementService : IBulkOperationsWithCarrierShipmentsService<PPLShipment>
    {
        /// <summary>
        /// Holds the PPL shipment rows that every operation here reads and updates.
        /// </summary>
        private readonly IRepository<PPLShipment> _shipmentRepository;
        private readonly IShipmentService _shipmentService;
        private readonly IWarehouseStockService _warehouseStockService;
        private readonly IOrderService _orderService;
        private readonly IAddressService _addressService;
        private readonly ICountryService _countryService;
        private readonly ISettingService _settingService;
        private readonly ILogger _logger;
        private readonly IPPLShipmentAdminService _PPLShipmentAdminService;
        private readonly IPPLApiService _PPLApiService;
        private readonly IWarehouseAttributeService _warehouseAttributeService;
        private readonly IStoreContext _storeContext;
        /// <summary>
        /// Prefix for log messages from the collection and cancellation paths; the label path logs
        /// with its own text.
        /// </summary>
        private string _logContext = "PPL Pickup Order";

        #region Constructor

        public PPLShipmentBulkManagementService(IRepository<PPLShipment> shipmentRepository,
                                                   IShipmentService shipmentService,
                                                   IWarehouseStockService warehouseStockService,
                                                   IOrderService orderService,
                                                   IAddressService addressService,
                                                   ICountryService countryService,
                                                   ISettingService settingService,
                                                   ILogger logger,
                                                   IPPLShipmentAdminService PPLShipmentAdminService,
                                                   IPPLApiService PPLApiService,
                                                   IWarehouseAttributeService warehouseAttributeService,
                                                   IStoreContext storeContext)
        {
            _shipmentRepository = shipmentRepository;
            _shipmentService = shipmentService;
            _warehouseStockService = warehouseStockService;
            _orderService = orderService;
            _addressService = addressService;
            _countryService = countryService;
            _settingService = settingService;
            _logger = logger;
            _PPLShipmentAdminService = PPLShipmentAdminService;
            _PPLApiService = PPLApiService;
            _warehouseAttributeService = warehouseAttributeService;
            _storeContext = storeContext;
        }

        #endregion

        #region Vyhledávání a získávání

        /// <summary>
        /// Vyhledá zásilky dle filtru.
        /// </summary>        
        public async Task<IPagedList<PPLShipment>> SearchAsync(BaseShipmentSearchModel search)
        {
            // Rows without a carrier shipment id never appear in search results, whatever the
            // filter.
            var query = _shipmentRepository.Table
                .Where(s => !string.IsNullOrEmpty(s.CarrierShipmentId));

            // Date bounds are inclusive and are compared directly against CreatedOnUtc, with no
            // time-zone conversion here.
            if (search.FromDate.HasValue)
                query = query.Where(s => s.CreatedOnUtc >= search.FromDate.Value);
            if (search.ToDate.HasValue)
                query = query.Where(s => s.CreatedOnUtc <= search.ToDate.Value);
            // Substring match, so a partial carrier shipment number finds every row containing it.
            if (!string.IsNullOrWhiteSpace(search.ShipmentNumber))
                query = query.Where(s => s.CarrierShipmentId.Contains(search.ShipmentNumber));
            if (!string.IsNullOrWhiteSpace(search.Receiver))
                query = query.Where(s => s.Name.Contains(search.Receiver));

            // Sorting newest-first before paging keeps page contents stable between requests.
            query = query.OrderByDescending(s => s.Id);
            // Page is one-based in the search model: Page 3 with PageSize 20 becomes index 2,
            // which is rows 41 to 60.
            return await query.ToPagedListAsync(search.Page - 1, search.PageSize);
        }

        /// <summary>
        /// Získá zásilky podle jejich ID.
        /// </summary>
        public async Task<IList<PPLShipment>> GetByIdsAsync(List<int> ids)
        {
            // Returns an empty list rather than null, so callers can call Any() or Count without a
            // null check.
            if (ids == null || ids.Count == 0)
                return new List<PPLShipment>();

            // Duplicate ids in the input do not duplicate rows, because the filter only tests
            // membership.
            return await _shipmentRepository.Table.Where(x => ids.Contains(x.Id)).ToListAsync();
        }

        #endregion

        #region Hromadné svozy

        /// <summary>
        /// Provede hromadný svoz vybraných zásilek.
        /// </summary>
        public async Task OrderCollectionAsync(List<int> ids)
        {
            if (ids == null || ids.Count == 0) return;

            // Only rows that have an order and a carrier shipment id and are not yet in a pickup
            // batch come back.
            var shipments = await GetShipmentsWithOrdersAsync(ids);
            if (!shipments.Any()) return;

            int totalUpdatedShipments = 0;
            int totalPickupOrdersCreated = 0;

            // The null-forgiving Value holds because GetShipmentsWithOrdersAsync kept only rows
            // with OrderId. Example: ids 5 and 6 on order 100 and id 7 on order 101 give two batch
            // calls, one per order.
            foreach (var grp in shipments.GroupBy(s => s.OrderId!.Value))
            {
                int orderId = grp.Key;
                var shipmentsForOrder = grp.ToList();

                // Volání svozu pro jednu objednávku
                int updatedCount = await ProcessPPLCollectionForOrderAsync(orderId, shipmentsForOrder);

                // Any failure inside the per-order call is logged there and returns 0, so the loop
                // goes on to the next order and the failure is not counted.
                if (updatedCount > 0)
                {
                    totalPickupOrdersCreated++;
                    totalUpdatedShipments += updatedCount;
                }
            }

            // Logged even when every order failed, in which case both totals are zero.
            await _logger.InformationAsync($"{_logContext}: dokončeno. Vytvořeno pickup objednávek: {totalPickupOrdersCreated}, " +
                $"aktualizovaných PPL zásilek: {totalUpdatedShipments}.");
        }

        /// <summary>
        /// Zruší vybrané zásilky se svozem.
        /// </summary>
        public async Task CancelCollectionAsync(List<int> ids)
        {
            if (ids == null || ids.Count == 0) return;

            var shipments = await GetByIdsAsync(ids);
            // Rows without a pickup id are skipped without a log entry unless none of the selected
            // rows has one.
            if (shipments == null || !shipments.Any()) return;

            var shipmentsWithPickup = shipments
                .Where(s => !string.IsNullOrWhiteSpace(s.CarrierPickupOrderId))
                .ToList();

            if (!shipmentsWithPickup.Any())
            {
                await _logger.WarningAsync(_logContext + ": žádné zásilky se svozem ke zrušení.");
                return;
            }

            // Settings come from the active store scope here, while collection uses each order's
            // StoreId.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var PPLSettings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            // The ClientID is sent as CustomerReference, matching the value put in the collection
            // request.
            var clientId = PPLSettings.ClientID?.Trim();
            if (string.IsNullOrWhiteSpace(clientId))
            {
                await _logger.WarningAsync(_logContext + ": nelze zrušit svoz – chybí PPL ClientID v nastavení.");
                return;
            }

            foreach (var shipment in shipmentsWithPickup)
            {
                // The order id is what identifies the pickup at PPL, because collection sent it as
                // ReferenceId.
                if (!shipment.OrderId.HasValue || shipment.OrderId.Value <= 0)
                {
                    await _logger.WarningAsync(
                        $"{_logContext}: nelze zrušit svoz – zásilkaId={shipment.Id} nemá OrderId.");
                    continue;
                }

                // Example: OrderId 100 is sent as OrderReference "100". Rows that share an order
                // each send their own cancel request with the same reference.
                var orderReference = shipment.OrderId.Value.ToString();
                // The pickup id is only used in log messages; the request itself does not carry
                // it.
                var pickupId = shipment.CarrierPickupOrderId?.Trim();

                var apiRequest = new PPLCancelOrderRequest
                {
                    CustomerReference = clientId,
                    OrderReference = orderReference,
                    Note = "Pickup cancelled from admin"
                };

                // If the API call throws, the row keeps its pickup id and the loop moves to the
                // next row.
                try
                {
                    await _PPLApiService.CancelOrderAsync(apiRequest);
                }
                catch (Exception ex)
                {
                    await _logger.ErrorAsync(
                        $"{_logContext}: chyba při rušení svozu (pickupId='{pickupId}', orderId={shipment.OrderId}, carrierShipmentRowId={shipment.Id}).",
                        ex);
                    continue;
                }

                // Clearing the pickup id makes the row eligible again for OrderCollectionAsync,
                // whose filter requires a blank CarrierPickupOrderId.
                shipment.CarrierPickupOrderId = string.Empty;
                shipment.CarrierPickupOrderDateUtc = null;
                shipment.Status = PickupPointStatus.OrderCreatedByPPL;

                // Each row is saved right after its own cancellation, so earlier rows stay
                // cancelled even if a later one fails.
                await _shipmentRepository.UpdateAsync(shipment, true);

                await _logger.InformationAsync(
                    $"{_logContext}: svoz zrušen (pickupId='{pickupId}', orderId={shipment.OrderId}).");
            }
        }

        #endregion

        #region Tisk štítků

        /// <summary>
        /// Returns null when nothing could be printed. Returns a raw PDF when exactly one distinct
        /// NopCommerce shipment is involved, otherwise a ZIP.
        /// </summary>
        public async Task<BulkFileResult?> PrintLabelsAsync(List<int> shipmentIds)
        {
            if (shipmentIds == null || shipmentIds.Count == 0)
                return null;

            // Duplicate ids are removed before loading.
            var shipments = await GetByIdsAsync(shipmentIds.Distinct().ToList());
            if (shipments == null || shipments.Count == 0)
                return null;

            // Labels are generated per NopCommerce shipment, not per PPL row. Rows without
            // ShipmentId are dropped, and two rows pointing to the same shipment produce one
            // label.
            var nopShipmentIds = shipments
                .Where(s => s.ShipmentId.HasValue)
                .Select(s => s.ShipmentId!.Value)
                .Distinct()
                .ToList();

            if (nopShipmentIds.Count == 0)
                return null;

            // Single label: return PDF as is
            if (nopShipmentIds.Count == 1)
            {
                // Choosing the branch by distinct shipment ids means two selected rows for the
                // same shipment still yield a single PDF.
                int nopShipmentId = nopShipmentIds[0];

                PPLLabelResult label;

                // Unlike the ZIP branch, an exception from label generation is not caught here and
                // reaches the caller.
                label = await _PPLShipmentAdminService.GenerateLabelPdfAsync(nopShipmentId);


                if (!label.Success || label.LabelBytes == null || label.LabelBytes.Length == 0)
                    return null;

                return new BulkFileResult
                {
                    Bytes = label.LabelBytes,
                    ContentType = "application/pdf",
                    FileName = $"PPL-label-{nopShipmentId}.pdf"
                };
            }

            // Multiple labels: return ZIP (bundle all PDFs)
            int added = 0;
            // leaveOpen: true keeps zipStream usable after the archive is disposed. The archive
            // must be disposed before ToArray because ZipArchive writes its central directory on
            // dispose.
            using var zipStream = new MemoryStream();
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: true))
            {
                foreach (int nopShipmentId in nopShipmentIds)
                {
                    PPLLabelResult label;
                    try
                    {
                        // Each label is generated inside its own try, so one failing shipment does
                        // not stop the others.
                        label = await _PPLShipmentAdminService.GenerateLabelPdfAsync(nopShipmentId);
                        if (!label.Success || label.LabelBytes == null || label.LabelBytes.Length == 0)
                        {
                            await _logger.WarningAsync(
                                $"PPL bulk print: label missing for nopShipmentId={nopShipmentId}");
                            continue;
                        }

                        // Entry names cannot collide because the ids were made distinct above.
                        var entry = archive.CreateEntry($"PPL-label-{nopShipmentId}.pdf", CompressionLevel.Fastest);
                        // The entry stream is disposed at the end of each iteration. In Create
                        // mode a ZipArchive allows only one open entry at a time, so the next
                        // CreateEntry depends on this.
                        await using var entryStream = entry.Open();
                        await entryStream.WriteAsync(label.LabelBytes, 0, label.LabelBytes.Length);
                        added++;
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and that label is left out of the ZIP.
                        await _logger.ErrorAsync(
                            $"PPL bulk print failed for nopShipmentId={nopShipmentId}", ex);
                    }
                }

                // With no label written, the method returns null instead of an empty archive.
                if (added == 0)
                    return null;
            }

            // Runs after the using block has closed the archive, so the bytes form a complete ZIP.
            // The file name carries a UTC timestamp.
            return new BulkFileResult
            {
                Bytes = zipStream.ToArray(),
                ContentType = "application/zip",
                FileName = $"PPL-labels-{DateTime.UtcNow:yyyyMMdd-HHmmss}.zip"
            };
        }

        #endregion

        #region Privátní pomocné metody

        /// <summary>
        /// Zavolá svoz pro jednu objednávku podle datové struktury.
        /// </summary>
        private async Task<int> ProcessPPLCollectionForOrderAsync(
            int orderId,
            IList<PPLShipment> shipmentsForOrder)
        {
            // Returning 0 signals the caller that no pickup order was created for this order.
            if (shipmentsForOrder == null || shipmentsForOrder.Count == 0)
                return 0;

            // A missing order is logged and skipped.
            var order = await _orderService.GetOrderByIdAsync(orderId);
            if (order == null)
            {
                await _logger.WarningAsync(_logContext + $": objednávka {orderId} nenalezena.");
                return 0;
            }

            // Check if order items exist
            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
            // An order without items gets no pickup.
            if (!orderItems.Any())
            {
                await _logger.WarningAsync(_logContext + $": objednávka {orderId} nemá žádné položky.");
                return 0;
            }

            // Group by product, summing quantity
            var productQuantities = orderItems
                .GroupBy(oi => oi.ProductId)
                .ToDictionary(g => g.Key, g => g.Sum(x => x.Quantity));

            // The same default warehouse is used as the pickup place for every order, whatever
            // store it belongs to.
            var warehouse = await _warehouseAttributeService.GetDefaultWarehouseAsync();
            if (warehouse == null || warehouse.Id <= 0)
            {
                await _logger.WarningAsync($"PPL pickup: nepodařilo se nalézt výchozí sklad (orderId={orderId}).");
                return 0;
            }

            // Wraps the warehouse so its address can be resolved by WarehouseHelper.
            var warehouseInfo = WarehouseHelper.CreateFromWarehouse(warehouse);

            var (address, country) = await WarehouseHelper.GetWarehouseAddressAsync(
                _addressService,
                _countryService,
                _logger,
                warehouseInfo,
                orderId,
                _logContext);

            // Without a warehouse address there is no sender for the pickup, so the order is
            // skipped.
            if (address == null)
                return 0;

            // Null means missing credentials, which GetValidPPLSettingsAsync has already logged.
            var PPLSettings = await GetValidPPLSettingsAsync(order.StoreId, orderId);
            if (PPLSettings == null)
                return 0;

            // One pickup date is computed per order and used as both the request SendDate and the
            // date stored on each row.
            var pickupDate = DateHelper.GetNextWorkingDayPickupDateUtc(null);
            // Tells PPL how many parcels to collect: three rows for an order give ShipmentCount 3.
            var shipmentCount = shipmentsForOrder.Count;

            var batchRequest = BuildPplCollectionOrderBatchRequest(
                order,
                warehouseInfo,
                address,
                country,
                pickupDate,
                shipmentCount,
                PPLSettings);

            string batchId;
            try
            {
                // Any API exception leaves the rows untouched, so they stay eligible for a later
                // collection run.
                batchId = await _PPLApiService.CreateOrderBatchAsync(batchRequest);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync(_logContext + $": chyba při volání PPL /order/batch pro orderId={orderId}.", ex);
                return 0;
            }

            // A blank batch id is treated as a failure, because storing it would leave the rows
            // looking as if they had no pickup.
            if (string.IsNullOrWhiteSpace(batchId))
            {
                await _logger.WarningAsync(_logContext + $": PPL /order/batch vrátil prázdný batchId pro orderId={orderId}.");
                return 0;
            }

            int updatedCount = 0;

            foreach (var sp in shipmentsForOrder)
            {
                // Once the batch id is stored, later collection runs skip these rows and
                // cancellation can find them.
                sp.CarrierPickupOrderId = batchId;
                sp.CarrierPickupOrderDateUtc = pickupDate;

                // Rows are saved one at a time. A save failure is not caught here and leaves
                // earlier rows of this order already updated.
                await _shipmentRepository.UpdateAsync(sp);
                updatedCount++;
            }

            await _logger.InformationAsync(_logContext +
                $": vytvořen pickup batch pro orderId={orderId}, batchId={batchId}, " +
                $"updated={updatedCount}, totalForOrder={shipmentsForOrder.Count}.");

            // Equals the number of rows for the order when every save succeeds.
            return updatedCount;
        }

        /// <summary>
        /// Načte všechny zásilky pro dané ID, které jsou navázané na objednávku a nemají vypočteno svozové ID.
        /// </summary>
        private async Task<IList<PPLShipment>> GetShipmentsWithOrdersAsync(List<int> ids)
        {
            // The same ids may include rows already in a pickup batch; those are removed by the
            // filter below.
            var shipments = await GetByIdsAsync(ids);
            if (!shipments.Any())
                return Array.Empty<PPLShipment>();

            // OrderId is needed for grouping, a carrier shipment id means the parcel exists at
            // PPL, and a blank pickup id means it has not been collected yet.
            return shipments
                .Where(s => s.OrderId.HasValue)
                .Where(s => !string.IsNullOrWhiteSpace(s.CarrierShipmentId))
                .Where(s => string.IsNullOrWhiteSpace(s.CarrierPickupOrderId)) // filtr na svozové ID
                .ToList();
        }

        /// <summary>
        /// Načtení a ověření PPL nastavení pro daný store.
        /// </summary>
        private async Task<PPLSettings> GetValidPPLSettingsAsync(int storeId, int orderId)
        {
            // Uses the order's store, so stores with different PPL accounts are handled
            // separately.
            var PPLSettings = await _settingService.LoadSettingAsync<PPLSettings>(storeId);

            // All three values must be non-blank; a single missing one skips the order.
            if (string.IsNullOrWhiteSpace(PPLSettings.ApiUrl)
                || string.IsNullOrWhiteSpace(PPLSettings.ClientID)
                || string.IsNullOrWhiteSpace(PPLSettings.ClientSecret))
            {
                await _logger.WarningAsync(_logContext +
                    $": chybí ApiUrl/ClientID/ClientSecret pro storeId={storeId}. Objednávka {orderId}.");
                // Callers check for null and return 0.
                return null;
            }

            return PPLSettings;
        }

        /// <summary>
        /// Sestavení PPLOrderBatchRequest pro svoz.
        /// </summary>
        private PPLOrderBatchRequest BuildPplCollectionOrderBatchRequest(
           Order order,
           WarehouseStockInfo warehouseInfo,
           Address address,
           Country country,
           DateTime pickupDate,
           int shipmentCount,
           PPLSettings pplSettings)
        {
            var warehouse = warehouseInfo.Warehouse;
            // The order id string becomes ReferenceId, the same value CancelCollectionAsync later
            // sends as OrderReference.
            var referenceId = order.Id.ToString();
            // Every collection request uses the BUSS product.
            const PPLProduct product = PPLProduct.BUSS;

            var sender = BuildSenderFromWarehouseAddress(warehouse, address, country);

            // The warehouse is the sender, with Recipient null and no time window. The note falls
            // back to the order id when CustomOrderNumber is null. The email comes from the
            // warehouse address.
            var orderRequest = new PPLOrderRequest
            {
                OrderType = Core.Enums.PPLOrderType.CollectionOrder,
                ReferenceId = referenceId,
                Note = "Pickup for order " + (order.CustomOrderNumber ?? order.Id.ToString()),
                CustomerReference = pplSettings.ClientID,
                SendDate = pickupDate,
                SendTimeFrom = null,
                SendTimeTo = null,
                ProductType = product,
                ShipmentCount = shipmentCount,
                Sender = sender,
                Recipient = null,
                Email = address.Email
            };

            // One order per batch, matching the one-call-per-order loop in OrderCollectionAsync.
            return new PPLOrderBatchRequest
            {
                Orders = new List<PPLOrderRequest> { orderRequest }
            };
        }
        private static PPLOrderParty BuildSenderFromWarehouseAddress(
            Warehouse warehouse,
            Address address,
            Country country)
        {
            // A blank warehouse name falls back to "Warehouse".
            var name = !string.IsNullOrWhiteSpace(warehouse.Name)
                ? warehouse.Name
                : "Warehouse";

            // Country falls back to "CZ" when no country was resolved. Contact is trimmed, so a
            // first name with a null last name gives just the first name with no trailing space.
            return new PPLOrderParty
            {
                Name = name,
                Name2 = null,
                Street = address.Address1,
                City = address.City,
                ZipCode = address.ZipPostalCode,
                Country = country?.TwoLetterIsoCode ?? "CZ",
                Contact = (address.FirstName + " " + address.LastName).Trim(),
                Phone = address.PhoneNumber,
                Email = address.Email,
            };
        }

        #endregion
    }
}
