/*
 * Builds the list of orders to send to the ERP system. Recent orders without an OrderExtender row,
 * plus extenders whose MS5ID is still Guid.Empty, are each mapped to an OrderDTO concurrently. Any
 * order that cannot be mapped becomes null, is logged, and is dropped. Each item's quantity is
 * converted into basic units through a chain of lookups: product attribute mappings, then the
 * attribute value whose name equals the selected unit, then that value's unit base amount.
 */
using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Fendalia.Plugin.Misc.S5SynchroOrder.DTOs;
using Fendalia.Plugin.Misc.S5SynchroOrder.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Configuration;
using Fendalia.Nop.Utils.Helpers;
using Fendalia.Nop.Utils.Logging;

namespace Fendalia.Plugin.Misc.S5SynchroOrder.Services.Helpers
{
	public sealed class OrderGetProcessor
	{
		private readonly IRepository<OrderExtender> _orderExtenderRepository;
		private readonly IRepository<CustomerExtender> _customerExtenderRepository;
		private readonly IRepository<Nop.Core.Domain.Orders.Order> _orderRepository;
		private readonly IRepository<Product> _productRepository;
		private readonly IOrderService _orderService;
		private readonly ISettingService _settingService;
		private readonly IStoreContext _storeContext;
		private readonly Nop.Data.IRepository<Fendalia.Plugin.Misc.S5SynchroProduct.Domain.ProductExtender> _productExtenderRepository;
		private readonly IRepository<Fendalia.Plugin.Misc.S5SynchroProduct.Domain.ProductAttributeValueUnitBaseAmount> _productAttributeValueUnitBaseAmountRepository;
		private readonly IRepository<Nop.Core.Domain.Catalog.ProductAttributeValue> _productAttributeValueRepository;
		private readonly IRepository<Nop.Core.Domain.Catalog.ProductAttributeMapping> _productAttributeMappingRepository;
		private readonly XmlHelper _xmlHelper;

		public OrderGetProcessor(
			IRepository<OrderExtender> orderExtenderRepository,
			IRepository<CustomerExtender> customerExtenderRepository,
			IRepository<Nop.Core.Domain.Orders.Order> orderRepository,
			IRepository<Product> productRepository,
			IOrderService orderService,
			ISettingService settingService,
			IStoreContext storeContext,
			Nop.Data.IRepository<Fendalia.Plugin.Misc.S5SynchroProduct.Domain.ProductExtender> productExtenderRepository,
			IRepository<Fendalia.Plugin.Misc.S5SynchroProduct.Domain.ProductAttributeValueUnitBaseAmount> productAttributeValueUnitBaseAmountRepository,
			IRepository<Nop.Core.Domain.Catalog.ProductAttributeValue> productAttributeValueRepository,
			IRepository<Nop.Core.Domain.Catalog.ProductAttributeMapping> productAttributeMappingRepository,
			XmlHelper xmlHelper)
		{
			_orderExtenderRepository = orderExtenderRepository;
			_customerExtenderRepository = customerExtenderRepository;
			_orderRepository = orderRepository;
			_productRepository = productRepository;
			_orderService = orderService;
			_settingService = settingService;
			_storeContext = storeContext;
			_productExtenderRepository= productExtenderRepository;
			_productAttributeValueUnitBaseAmountRepository = productAttributeValueUnitBaseAmountRepository;
			_productAttributeValueRepository = productAttributeValueRepository;
			_productAttributeMappingRepository = productAttributeMappingRepository;
			_xmlHelper = xmlHelper;
		}

		public async Task<List<OrderDTO>> GetOrders(StaticLoggerHelper logger)
		{
			try
			{
				var storeID = await _storeContext.GetActiveStoreScopeConfigurationAsync();
				// The value is read for the active store scope only. Because shared values are not
				// loaded, a missing store value falls back to 30.
				var syncDays = await _settingService.GetSettingByKeyAsync("SynchroOrderJobSettings.OrderSyncDays", 30, storeID, loadSharedValueIfNotFound: false);
				// Example: with 30 days, an order created 31 days ago is excluded.
				var cutoffDate = DateTime.UtcNow.AddDays(-syncDays); //default 30 days

				// The subquery leaves out any order that already has an extender row. Orders are
				// sorted oldest first, and Task.WhenAll keeps that order in the results.
				var nopOrders = await _orderRepository.Table
					.Where(o => o.CreatedOnUtc >= cutoffDate
								&& !_orderExtenderRepository.Table.Any(e => e.NOPCOrderID == o.Id))
					.OrderBy(o => o.CreatedOnUtc)
					.ToListAsync();

				// No date cutoff applies here, so an extender row is picked up however old its
				// order is.
				var extenders = await _orderExtenderRepository.Table
					.Where(e => e.MS5ID == Guid.Empty)
					.ToListAsync();

				// Select is lazy, so the tasks start only when WhenAll enumerates them. Results
				// list new orders first, then extender-based ones.
				var allTasks = nopOrders.Select(order => ProcessOrderToDTOAsync(order, logger))
					.Concat(extenders.Select(extender => ProcessOrderExtenderToDTOAsync(extender, logger)));

				var results = await Task.WhenAll(allTasks);
				// Orders that failed or were skipped come back as null and are removed here.
				return results.Where(dto => dto != null).ToList();
			}
			catch (Exception ex)
			{
				// Any failure in the queries above yields an empty list instead of an exception.
				logger.LogError($"Error occurred while retrieving orders. Exception {ex.Message}. {ex.StackTrace}");
				return new List<OrderDTO>();
			}
		}

		private async Task<OrderDTO?> ProcessOrderToDTOAsync(Nop.Core.Domain.Orders.Order nopOrder, StaticLoggerHelper logger)
		{
			try
			{
				// If the customer has no extender row or an empty ERP id, the order is skipped.
				var customer = await _customerExtenderRepository.Table.FirstOrDefaultAsync(c => c.NOPCCustomerID == nopOrder.CustomerId);
				if (string.IsNullOrEmpty(customer?.ExternalERPID)) return null;

				// The ERP id must parse as a Guid; otherwise the order is skipped rather than sent
				// with an empty customer id.
				if (!Guid.TryParse(customer.ExternalERPID, out var externalId)) return null;

				var ozErpId = await GetOzErpIdAsync(nopOrder.CustomValuesXml);

				// OrderedByOZ is true only when a non-empty OZ id was parsed from the order's
				// custom values.
				var orderDTO = new OrderDTO
				{
					OrderNumber = nopOrder.CustomOrderNumber,
					KenticoOrderId = nopOrder.Id,
					CustomerID = externalId,
					OrderDate = nopOrder.CreatedOnUtc,
					Note = nopOrder.CheckoutAttributeDescription,
					InternalNote = "",
					OrderedByOZ = ozErpId != Guid.Empty,
					OzErpID = ozErpId,
					MecOrderID = Guid.Empty,
					ErrorMessage = null,
					Status = OrderStatusType.Unknown,
					OrderItems = new()
				};

				var orderItems = await _orderService.GetOrderItemsAsync(nopOrder.Id);
				// This query is deferred and is run by both lookups below. ToDictionaryAsync
				// throws on a duplicate key, and the catch then drops the whole order.
				var productIds = orderItems.Select(oi => oi.ProductId).Distinct();
				var products = await _productRepository.Table
					.Where(p => productIds.Contains(p.Id))
					.ToDictionaryAsync(p => p.Id);

				var productExtenders = await _productExtenderRepository.Table
					.Where(pe => productIds.Contains(pe.NOPCProductID))
					.ToDictionaryAsync(pe => pe.NOPCProductID);

				foreach (var orderItem in orderItems)
				{
					products.TryGetValue(orderItem.ProductId, out var productItem);
					productExtenders.TryGetValue(orderItem.ProductId, out var pExtenderItem);
					decimal amountPerBasicUnit = default;

					var selectedUnitName = "unknown";
					// The unit is taken from the attribute description text first. The attributes
					// XML is read only when that returns null.
					var selectedUnitNameFromXml = _xmlHelper.ExtractSelectedUnit(orderItem.AttributeDescription);
					// get selected unit (nop string) from AttributeDescription
					selectedUnitName = selectedUnitNameFromXml == null ? await _xmlHelper.ExtractSelectedUnitFromXml(orderItem.AttributesXml, logger) : selectedUnitNameFromXml;

					// A unit of "unknown" (in any case) skips the lookup. The amount then stays 0,
					// and the check below rejects the order.
					if (!string.Equals(selectedUnitName, "unknown", StringComparison.OrdinalIgnoreCase))
					{
						amountPerBasicUnit = GetUnitBasicAmount(orderItem.ProductId, selectedUnitName, logger) ?? default;
					}

					// basic amount cannot be 0
					if (amountPerBasicUnit == 0)
					{
						// Throwing rejects the entire order, not just this item, because the catch
						// below returns null for the order.
						throw new Exception($"Error processing amountPerBasicUnit for product {orderItem.ProductId}. Order cannot be send to ERP system.");
					}
					// Example: quantity 3 with 2.5 basic units per selected unit gives 7.5.
					orderDTO.OrderItems.Add(new OrderItemDTO
					{
						OrderID = nopOrder.Id,
						KenticoOrderItemID = orderItem.Id,
						Quantity = orderItem.Quantity * amountPerBasicUnit,
						Name = productItem?.Name ?? "Unknown Product",
						Partnumber = productItem?.ManufacturerPartNumber ?? "N/A",
						UnitName = selectedUnitName,
						MecOrderID = Guid.Empty,
						MecOrderItemID = Guid.Empty
					});
				}
				return orderDTO;
			}
			catch (Exception ex)
			{
				// The full exception, including its stack trace, is logged together with the order
				// id.
				logger.LogError($"Error processing order {nopOrder.Id}: {ex}");
				return null;
			}
		}
		/// <summary>
		/// Returns Guid.Empty in three cases: the XML is empty, the configured key name is empty,
		/// or the stored value is not a Guid.
		/// </summary>
		private async Task<Guid> GetOzErpIdAsync(string orderCustomXmlValues)
		{
			if (string.IsNullOrEmpty(orderCustomXmlValues)) return Guid.Empty;

			var storeID = await _storeContext.GetActiveStoreScopeConfigurationAsync();
			// The setting holds the name of the custom value to read. When the store has no value
			// of its own, it defaults to "OzCustomerID".
			var ozCustomerIdKeyAttributeName = await _settingService.GetSettingByKeyAsync<string>(
				"CustomerOzSettings.OzCustomerIdKey",
				loadSharedValueIfNotFound: false,
				defaultValue: "OzCustomerID",
				storeId: storeID);
			if (string.IsNullOrEmpty(ozCustomerIdKeyAttributeName)) return Guid.Empty;

			return Guid.TryParse(_xmlHelper.GetCustomValueFromXml(orderCustomXmlValues, ozCustomerIdKeyAttributeName), out var ozErpId) ? ozErpId : Guid.Empty;
		}

		private async Task<OrderDTO?> ProcessOrderExtenderToDTOAsync(OrderExtender extender, StaticLoggerHelper logger)
		{
			try
			{
				// The order is reloaded by id. If it no longer exists, the extender is skipped.
				var order = await _orderService.GetOrderByIdAsync(extender.NOPCOrderID);
				return order == null ? null : await ProcessOrderToDTOAsync(order, logger);
			}
			catch (Exception ex)
			{
				logger.LogError($"Error processing OrderExtender {extender.Id}. Exception message: {ex.Message}, {ex.StackTrace}");
				return null;
			}
		}

		// Get basic amount per product and selected unit
		private decimal? GetUnitBasicAmount(int productID, string selectedUnitName, StaticLoggerHelper logger)
		{
			// Null is returned when there are no mappings, no value with a matching name, no base
			// amount row, or an exception. The caller turns null into 0, which rejects the order.
			decimal? basicUnitAmount = null;
			try
			{
				// These queries run synchronously, unlike the async lookups in the caller.
				var orderProductAttributeMappingIDs = _productAttributeMappingRepository.Table
					.Where(pam => pam.ProductId == productID)
					.Select(pam => pam.Id)
					.Distinct()
					.ToList();

				if (!orderProductAttributeMappingIDs.Any()) return basicUnitAmount;

				// Names are compared trimmed and lowercased, so " Box" matches "box". The first
				// match across all of the product's mappings is used.
				var productAttributeValueID = _productAttributeValueRepository.Table
					.Where(pav => orderProductAttributeMappingIDs.Contains(pav.ProductAttributeMappingId)
						&& pav.Name.Trim().ToLower() == selectedUnitName.Trim().ToLower())
					.Select(pav => (int?)pav.Id)
					.FirstOrDefault();

				// A missing or non-positive id ends the lookup early.
				if (!productAttributeValueID.HasValue || productAttributeValueID.Value <= 0) return basicUnitAmount;

				// The base amount comes from the first row linked to that attribute value. Null
				// means there is no such row.
				basicUnitAmount = _productAttributeValueUnitBaseAmountRepository.Table
					.Where(a => a.ProductAttributeValueID == productAttributeValueID.Value)
					.Select(a => (decimal?)a.AmountPerBasicUnit)
					.FirstOrDefault();

				return basicUnitAmount;
			}
			catch (Exception ex)
			{
				// The product id and the full exception are logged.
				logger.LogError($"Error getting amountPerBasicUnit from ProductAttributeValue - ProductAttributeValueUnitBaseAmount for product: {productID}. Exception: {ex}");
				return basicUnitAmount;
			}
		}
	}
}
