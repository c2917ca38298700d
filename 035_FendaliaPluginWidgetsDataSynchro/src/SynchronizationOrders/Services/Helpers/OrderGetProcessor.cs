/*
 * Builds the list of orders to send to an external ERP system from the store's orders. GetOrders
 * gathers two sets: orders created within a configurable number of days that have no OrderExtender
 * row yet, and OrderExtender rows whose ExternalID is still empty. The second set is resolved back
 * to orders, and both sets go through ProcessOrderToDTOAsync. That method maps the customer to ERP
 * IDs through CustomerExtender, reads an optional second customer ID from the order's custom
 * values, and converts each item's quantity into the product's basic unit through the attribute
 * tables. Any order that cannot be converted is logged and returned as null, and GetOrders filters
 * those out.
 */
using Fendalia.Nop.Utils;
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Orders;
using System.Text.Json;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Services.Helpers
{
    /// <summary>
    /// Keeps no per-call data in fields, only the injected services, so GetOrders can be called
    /// repeatedly on one instance.
    /// </summary>
    public sealed class OrderGetProcessor
    {
        private readonly IRepository<OrderExtender> _orderExtenderRepository;
        private readonly IRepository<CustomerExtender> _customerExtenderRepository;
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IOrderService _orderService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IRepository<ProductExtender> _productExtenderRepository;
        private readonly IRepository<ProductAttributeValueUnitBaseAmount> _productAttributeValueUnitBaseAmountRepository;
        private readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;
        private readonly IRepository<ProductAttributeMapping> _productAttributeMappingRepository;
        /// <summary>
        /// Supplies the three XML and text lookups used here: the selected unit from an item's
        /// attribute description, the selected unit from its attributes XML, and a named custom
        /// value from the order's custom values.
        /// </summary>
        private readonly XmlHelper _xmlHelper;

        public OrderGetProcessor(
            IRepository<OrderExtender> orderExtenderRepository,
            IRepository<CustomerExtender> customerExtenderRepository,
            IRepository<Order> orderRepository,
            IRepository<Product> productRepository,
            IOrderService orderService,
            ISettingService settingService,
            IStoreContext storeContext,
            IRepository<ProductExtender> productExtenderRepository,
            IRepository<ProductAttributeValueUnitBaseAmount> productAttributeValueUnitBaseAmountRepository,
            IRepository<ProductAttributeValue> productAttributeValueRepository,
            IRepository<ProductAttributeMapping> productAttributeMappingRepository,
            XmlHelper xmlHelper)
        {
            _orderExtenderRepository = orderExtenderRepository;
            _customerExtenderRepository = customerExtenderRepository;
            _orderRepository = orderRepository;
            _productRepository = productRepository;
            _orderService = orderService;
            _settingService = settingService;
            _storeContext = storeContext;
            _productExtenderRepository = productExtenderRepository;
            _productAttributeValueUnitBaseAmountRepository = productAttributeValueUnitBaseAmountRepository;
            _productAttributeValueRepository = productAttributeValueRepository;
            _productAttributeMappingRepository = productAttributeMappingRepository;
            _xmlHelper = xmlHelper;
        }

        /// <summary>
        /// Returns DTOs for new orders first, then for pending retries. An order whose extender row
        /// has an empty ExternalID matches only the retry set, because the new-order query excludes
        /// any order with an extender row. Retry rows are not limited by the day window.
        /// </summary>
        public async Task<List<OrderDTO>> GetOrders(StaticLoggerHelper logger)
        {
            try
            {

                var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
                // Window length in days (the configured OrderSyncDays), default 30 per store scope;
                // with 30, an order created 31 days ago is no longer picked up as new.
                var orderSyncDays = await _settingService.GetSettingByKeyAsync("DataSynchronizationSettings.OrderSyncDays", 30, storeScope);

                var cutoffDate = DateTime.UtcNow.AddDays(-orderSyncDays);
                // The Any subquery checks only whether an extender row exists, not whether it
                // holds an ExternalID.
                var newOrdersQuery = _orderRepository.Table
                    .Where(o => o.CreatedOnUtc >= cutoffDate && !_orderExtenderRepository.Table.Any(e => e.NOPCOrderID == o.Id))
                    .OrderBy(o => o.CreatedOnUtc);

                var pendingExtenders = _orderExtenderRepository.Table
                    .Where(e => string.IsNullOrEmpty(e.ExternalID));

                // Select is lazy, so the conversions start only when Task.WhenAll enumerates the
                // concatenation. All orders from both sets are then processed concurrently.
                var newDtoTasks = (await newOrdersQuery.ToListAsync())
                    .Select(order => ProcessOrderToDTOAsync(order, logger));

                var retryDtoTasks = (await pendingExtenders.ToListAsync())
                    .Select(extender => ProcessOrderExtenderToDTOAsync(extender, logger));

                var batchTask = await Task.WhenAll(Enumerable.Concat(newDtoTasks, retryDtoTasks));
                // Null entries are orders that were skipped or failed, so the result can be
                // shorter than the number of orders selected.
                var result = batchTask.Where(dto => dto != null).ToList();
                return result;
            }
            catch (Exception er)
            {
                // A failure in the queries themselves yields an empty list, so the caller receives
                // no orders for this run instead of an exception.
                logger.LogError($"Error occurred while retrieving orders. Exception {er.Message}. {er.StackTrace}");
                return new List<OrderDTO>();
            }
        }

        private async Task<OrderDTO?> ProcessOrderToDTOAsync(Order nopOrder, StaticLoggerHelper logger)
        {
            try
            {
                // If the customer has no extender row or that row's ExternalID is empty, the order
                // is skipped without logging.
                var customer = await _customerExtenderRepository.Table
                    .FirstOrDefaultAsync(c => c.NOPCCustomerID == nopOrder.CustomerId);

                if (string.IsNullOrEmpty(customer?.ExternalID))         
                    return null;

                // The custom value is parsed as a store customer ID: the representative who placed
                // the order, whose ERP ID goes with the ordering customer's.
                string ozOrderID = await GetOzErpIdAsync(nopOrder.CustomValuesXml);
                // Stays empty when the custom value is missing or not numeric, or when that
                // customer has no ExternalID. For example, a custom value "15" looks up the
                // extender with NOPCCustomerID 15. If its ExternalID is "E-7", OrderedByOZ becomes
                // true and OzErpID becomes "E-7". Otherwise they are false and null.
                string _ozOrderCustomerIdErpId = "";
                if (int.TryParse(ozOrderID, out int ozCustomerIdInt))
                {
                    var ozCustomer = await _customerExtenderRepository.Table
                        .FirstOrDefaultAsync(c => c.NOPCCustomerID == ozCustomerIdInt);
                    _ozOrderCustomerIdErpId = ozCustomer?.ExternalID;
                }
                
                // DeliveryCustomerID and CustomerParentID both take the customer's
                // ExternalParentID. Status always starts as Unknown.
                var orderDTO = new OrderDTO
                {
                    OrderNumber = nopOrder.CustomOrderNumber,
                    OrderID = nopOrder.Id,
                    CustomerID = customer.ExternalID,
                    CustomerParentID = customer.ExternalParentID,
                    DeliveryCustomerID = customer.ExternalParentID,
                    OrderDate = nopOrder.CreatedOnUtc,
                    Note = nopOrder.CheckoutAttributeDescription,
                    InternalNote = "",
                    OrderedByOZ = !string.IsNullOrEmpty(_ozOrderCustomerIdErpId),
                    OzErpID = string.IsNullOrEmpty(_ozOrderCustomerIdErpId) ? null : _ozOrderCustomerIdErpId,
                    ErrorMessage = null,
                    Status = OrderStatusType.Unknown,
                    OrderItems = new List<OrderItemDTO>()
                };

                IList<OrderItem> orderItems = await _orderService.GetOrderItemsAsync(nopOrder.Id);

                // productIds is a deferred query over the loaded items and feeds the two Contains
                // filters that follow.
                var productIds = orderItems
                    .Select(oi => oi.ProductId)
                    .Distinct();
                var products = await _productRepository.Table
                    .Where(p => productIds.Contains(p.Id))
                    .ToDictionaryAsync(p => p.Id);

                var productExtenders = await _productExtenderRepository.Table
                    .Where(pe => productIds.Contains(pe.NOPCProductID))
                    .ToListAsync();

                // DistinctBy keeps the first extender per product, so ToDictionary cannot throw on
                // duplicate product IDs.
                var productExtendersInDict = productExtenders.DistinctBy(pe => pe.NOPCProductID).ToDictionary(pe => pe.NOPCProductID, pe => pe);

                foreach (var orderItem in orderItems)
                {
                    products.TryGetValue(orderItem.ProductId, out var productItem);
                    productExtendersInDict.TryGetValue(orderItem.ProductId, out var productExtender);
                    decimal amountPerBasicUnit = default;

                    var orderedUnitName = "unknown";

                    // The unit name comes from the readable attribute description first and falls
                    // back to the attributes XML only when that returns null.
                    var unitAttribute = _xmlHelper.ExtractSelectedUnit(orderItem.AttributeDescription);
                    if (unitAttribute is null)
                        unitAttribute = await _xmlHelper.ExtractSelectedUnitFromXml(orderItem.AttributesXml, logger);
                    orderedUnitName = unitAttribute;

                    // When the unit is "unknown" in any casing, the lookup is skipped and
                    // amountPerBasicUnit stays 0.
                    if (!string.Equals(orderedUnitName, "unknown", StringComparison.OrdinalIgnoreCase))
                    {
                        amountPerBasicUnit = GetUnitBasicAmount(orderItem.ProductId, orderedUnitName, logger).GetValueOrDefault();
                    }

                    // Zero covers an unknown unit, a product without attribute mappings, no
                    // matching value name, a missing base-amount row, and a lookup error. The
                    // exception is caught by this method's catch, so the whole order is dropped,
                    // not just this item.
                    if (amountPerBasicUnit == 0m)
                    {
                        throw new Exception($"Error processing amountPerBasicUnit for product {orderItem.ProductId}. Order cannot be send to ERP system.");
                    }

                    // For example, 3 ordered units with an AmountPerBasicUnit of 2.5 are sent as
                    // 7.5.
                    orderDTO.OrderItems.Add(new OrderItemDTO
                    {
                        OrderID = nopOrder.Id,
                        OrderItemID = orderItem.Id,
                        Quantity = orderItem.Quantity * amountPerBasicUnit, // musi se poslat v zakladni jednotce polozky
                        Name = productItem?.Name ?? "Unknown Product",
                        Partnumber = productItem?.Sku ?? "N/A",
                        ProductExternalID = productItem?.ManufacturerPartNumber ?? "N/A",
                        UnitName = orderedUnitName
                    });

                    productItem = null;
                }

                // Appended to every order after its items, with quantity 1, no OrderItemID and a
                // fixed ProductExternalID.
                orderDTO.OrderItems.Add(new OrderItemDTO
                {
                    OrderID = nopOrder.Id,
                    Quantity = 1,
                    Name = "Doprava",
                    Partnumber = "Doprava",
                    ProductExternalID = "b3a9316b-2979-4922-9df8-1d8861c1b49c",
                    UnitName = "ks"
                });
                return orderDTO;
            }
            catch (Exception er)
            {
                // Logs the full exception text, including any inner exceptions, and returns null
                // so GetOrders leaves this order out.
                logger.LogError($"Error processing order {nopOrder.Id}: {er}");
                return null;
            }
        }

        /// <summary>
        /// Checks for custom xml values in order. Gets the OZ customer ID if present.
        /// </summary>
        /// <param name="orderCustomXmlValues">CustomValues in xml format.</param>
        /// <returns> OZ customer ID stored in the order's custom values.</returns>
        private async Task<string> GetOzErpIdAsync(string orderCustomXmlValues)
        {
            // An empty string here fails int.TryParse in the caller, so the order counts as not
            // placed on another customer's behalf.
            if (string.IsNullOrEmpty(orderCustomXmlValues))
                return string.Empty;

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The name of the custom value is itself a store-scoped setting with a default key.
            // Setting it to an empty value turns the lookup off.
            string ozCustomerIdKey = await _settingService.GetSettingByKeyAsync<string>(
                "CustomerOzSettings.OzCustomerIdKey",
                "OzCustomerID",
                storeScope);

            if (string.IsNullOrEmpty(ozCustomerIdKey))
                return string.Empty;

            var ozOrderID = _xmlHelper.GetCustomValueFromXml(orderCustomXmlValues, ozCustomerIdKey);
            return ozOrderID;
        }

        /// <summary>
        /// Najde Order podle extenderu a sestaví OrderDTO
        /// </summary>
        private async Task<OrderDTO?> ProcessOrderExtenderToDTOAsync(OrderExtender extender, StaticLoggerHelper logger)
        {
            try
            {
                // A missing order returns null without logging. Its extender row keeps an empty
                // ExternalID, so every GetOrders call selects it again.
                var order = await _orderService.GetOrderByIdAsync(extender.NOPCOrderID);
                if (order is null)
                    return null;

                // Errors during conversion are caught inside ProcessOrderToDTOAsync. This catch
                // mainly covers the order lookup.
                return await ProcessOrderToDTOAsync(order, logger);
            }
            catch (Exception er)
            {
                logger.LogError($"Error processing OrderExtender {extender.Id}. Exception message: {er.Message}, {er.StackTrace}");
                return null;
            }
        }

        /// <summary>
        /// Runs three synchronous queries in sequence: attribute mappings of the product, then a
        /// value whose name matches the unit, then that value's base-amount row. It returns null
        /// when the product has no mappings, no name matches, or a query throws. When no
        /// base-amount row exists, it returns the column type's default. The caller treats each of
        /// these as 0.
        /// </summary>
        private decimal? GetUnitBasicAmount(int productID, string selectedUnitName, StaticLoggerHelper logger)
        {
            decimal? result;

            try
            {
                var orderProductAttributeMappingIDs = _productAttributeMappingRepository.Table
                    .Where(pam => pam.ProductId == productID)
                    .Select(pam => pam.Id)
                    .Distinct()
                    .ToList();

                if (!orderProductAttributeMappingIDs.Any())
                    return default;

                // Names are compared after trimming and lowercasing, so "Kg " matches "kg". The
                // search runs across all of the product's attributes, and the first matching value
                // returned by the query wins.
                var productAttributeValueID = _productAttributeValueRepository
                    .Table
                    .Where(pav => orderProductAttributeMappingIDs.Contains(pav.ProductAttributeMappingId) &&
                                  pav.Name.Trim().ToLower() == selectedUnitName.Trim().ToLower())
                    .Select(pav => pav.Id)
                    .FirstOrDefault();

                // FirstOrDefault yields 0 for an int ID when nothing matched, which this check
                // treats as not found.
                if (productAttributeValueID <= 0)
                    return default;

                result = _productAttributeValueUnitBaseAmountRepository
                    .Table
                    .Where(a => a.ProductAttributeValueID == productAttributeValueID)
                    .Select(a => a.AmountPerBasicUnit)
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed here. The caller only sees a zero amount and
                // reports it with its own message.
                logger.LogError($"Error getting amountPerBasicUnit from ProductAttributeValue - ProductAttributeValueUnitBaseAmount for product: {productID}. Exception: {ex}");
                result = default;
            }

            return result;
        }
    }
}
