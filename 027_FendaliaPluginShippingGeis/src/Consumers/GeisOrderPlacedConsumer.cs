/*
 * When an order is placed, this finds the pending Geis row that checkout left for the customer and
 * turns it into the order's shipment record. It returns without changes when the order has no
 * shipping method, the method is not a Geis one, or no row in status None exists. Otherwise it
 * loads the current store's settings, builds package items from the order's products to estimate
 * box dimensions with the settings' defaults, and resolves the shipping method id and its target
 * country for the currency. It then fills in the price, cash on delivery, weight and dimensions
 * and saves the row as LinkedToNopOrder, which removes it from the None query of later orders.
 */
using Fendalia.Nop.Shipping.Core.Enums;
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Helpers;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.Geis.Consumers;

/// <summary>
/// Links the delivery choice the customer made at checkout to the placed order and fills in the
/// package, price and cash on delivery data the shipment export needs.
/// </summary>
public class GeisOrderPlacedConsumer : IConsumer<OrderPlacedEvent>
{
    private readonly IRepository<GeisShipment> _geisShipmentRepository;
    private readonly IGeisShippingOptionService _optionService;
    private readonly IOrderService _orderService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    public GeisOrderPlacedConsumer(
        IRepository<GeisShipment> geisShipmentRepository,
        IGeisShippingOptionService optionService,
        IOrderService orderService,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _geisShipmentRepository = geisShipmentRepository;
        _optionService = optionService;
        _orderService = orderService;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
    {
        var order = eventMessage.Order;
        if (string.IsNullOrEmpty(order.ShippingMethod))
            return;
        if (!await _optionService.IsGeisShippingMethodAsync(order.ShippingMethod))
            return;

        // The checkout records the choice before the order exists, as the customer's newest row
        // still in status None.
        var geisShipment = await _geisShipmentRepository.Table
            .Where(p => p.CustomerId == order.CustomerId && p.Status == PickupStatus.None)
            .OrderByDescending(p => p.CreatedOnUtc)
            .FirstOrDefaultAsync();

        // No pending row means checkout recorded no Geis choice, so the order keeps no Geis
        // record.
        if (geisShipment == null)
            return;

        // The settings come from the store the event runs in, not from the admin's store scope.
        var store = await _storeContext.GetCurrentStoreAsync();
        var settings = await _settingService.LoadSettingAsync<GeisSettings>(store.Id);

        var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
        var items = new List<GetShippingOptionRequest.PackageItem>();
        // Each order item becomes a package item with no cart item (null) and its product and
        // quantity. These items feed only the dimension estimate.
        foreach (var orderItem in orderItems)
        {
            var product = await _orderService.GetProductByOrderItemIdAsync(orderItem.Id);
            // Items whose product can't be found are left out of the dimensions. They still count
            // toward the weight below, which sums over all order items.
            if (product != null)
                items.Add(new GetShippingOptionRequest.PackageItem(null, product, orderItem.Quantity));
        }

        var dimensions = await ShippingDimensionHelper.CalculatePackageDimensionsAsync(items, settings.DefaultLength, settings.DefaultWidth, settings.DefaultHeight);
        // A public name that matches no option gives null, which is stored as 0. With 0 the option
        // lookup is skipped and the resolver receives a null target country.
        var shippingMethodId = (await _optionService.GetIdByPublicNameAsync(order.ShippingMethod)) ?? 0;
        var targetCountryIso2 = shippingMethodId > 0 ? (await _optionService.GetByIdAsync(shippingMethodId))?.TargetCountryIso2 : null;

        geisShipment.OrderId = order.Id;
        geisShipment.ShippingMethodId = shippingMethodId;
        geisShipment.Status = PickupStatus.LinkedToNopOrder;
        geisShipment.ShippingPrice = order.OrderShippingInclTax;
        geisShipment.Currency = ShipmentCurrencyResolver.Resolve(order, targetCountryIso2, "CZK", "CZ", "EUR");
        // The amount is the whole order total, shipping included. Whether it is actually collected
        // depends on UseCashOnDelivery, which this method does not set; the export builder sends 0
        // when that flag is off.
        geisShipment.CashOnDeliveryAmount = order.OrderTotal;
        // Each unit without a weight counts as 1, and weights are multiplied by quantity.
        geisShipment.Weight = orderItems.Sum(i => (i.ItemWeight ?? 1) * i.Quantity);
        // Worked example: two units weighing 0.5 each plus three units with no weight give 2 × 0.5
        // + 3 × 1 = 4.
        geisShipment.Length = dimensions.Length;
        geisShipment.Width = dimensions.Width;
        geisShipment.Height = dimensions.Height;
        geisShipment.Note = string.Empty;
        // Setting this to true makes the export builder send these computed dimensions instead of
        // the settings' defaults, unless an admin turns it off later.
        geisShipment.SpecifyDimensions = true;
        // The status change persists here, so the same customer's next order cannot pick up this
        // row again.
        await _geisShipmentRepository.UpdateAsync(geisShipment);
    }
}
