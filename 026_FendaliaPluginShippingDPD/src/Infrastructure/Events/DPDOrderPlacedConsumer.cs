/*
 * After an order is placed with a DPD shipping method, takes the customer's newest shipment record
 * still in Created status and fills it from the order. It copies the order id, shipping method id,
 * shipping price, currency, cash-on-delivery flag and amount, weight and package size, then marks
 * the record LinkedToNopOrder. Store settings supply the default package dimensions and the
 * payment method that counts as cash on delivery. Orders with another method, and customers with
 * no Created record, are left untouched.
 */
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Fendalia.Nop.Shipping.Helpers;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Events;

/// <summary>
/// Represents event consumer for completing DPD shipment data after order placement.
/// </summary>
public class DPDOrderPlacedConsumer : IConsumer<OrderPlacedEvent>
{
    private readonly IRepository<DPDShipment> _pickupRepository;
    private readonly IDPDShippingOptionService _optionService;
    private readonly IOrderService _orderService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    public DPDOrderPlacedConsumer(
        IRepository<DPDShipment> shipmentRepository,
        IDPDShippingOptionService optionService,
        IOrderService orderService,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _pickupRepository = shipmentRepository;
        _optionService = optionService;
        _orderService = orderService;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
    {
        var order = eventMessage.Order;
        // Orders without a shipping method, for example ones needing no shipping, stop here.
        if (string.IsNullOrEmpty(order.ShippingMethod))
            return;
        if (!await _optionService.IsDPDShippingMethodAsync(order.ShippingMethod))
            return;

        // If a customer has several Created records, only the newest by CreatedOnUtc is linked;
        // the older ones stay Created.
        var pickup = await _pickupRepository.Table
            .Where(p => p.CustomerId == order.CustomerId && p.Status == PickupPointStatus.Created)
            .OrderByDescending(p => p.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (pickup == null)
            return;

        var store = await _storeContext.GetCurrentStoreAsync();
        // Settings are read for the current store, so each store can set its own defaults and
        // cash-on-delivery method.
        var settings = await _settingService.LoadSettingAsync<DPDSettings>(store.Id);

        var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
        var items = new List<GetShippingOptionRequest.PackageItem>();

        foreach (var orderItem in orderItems)
        {
            // Items whose product cannot be found are left out of the size calculation, but they
            // still count in the weight sum below.
            var product = await _orderService.GetProductByOrderItemIdAsync(orderItem.Id);
            if (product != null)
                items.Add(new GetShippingOptionRequest.PackageItem(null, product, orderItem.Quantity));
        }

        // Both names are trimmed and compared ignoring case, so " Cod " matches "COD".
        // string.Equals also returns true when both values are null.
        var isCashOnDeliveryPaymentMethod = string.Equals(
            order.PaymentMethodSystemName?.Trim(),
            settings.CashOnDeliveryPaymentMethod?.Trim(),
            StringComparison.InvariantCultureIgnoreCase);

        // The configured default length, width and height are passed to the size calculation along
        // with the items.
        var dimensions = Services.Helpers.ShippingDimensionHelper.CalculatePackageDimensionsAsync(items, settings.DefaultLength, settings.DefaultWidth, settings.DefaultHeight);
        // A null id lookup becomes 0; then no option is loaded and the target country stays null.
        var shippingMethodId = (await _optionService.GetIdByPublicNameAsync(order.ShippingMethod)) ?? 0;
        string? targetCountryIso2 = null;
        if (shippingMethodId > 0)
        {
            var shippingOption = await _optionService.GetByIdAsync(shippingMethodId);
            targetCountryIso2 = shippingOption?.TargetCountryIso2;
        }
        // The resolver gets the order, the option's target country (possibly null) and the fixed
        // arguments CZK, CZ and EUR.
        var currency = ShipmentCurrencyResolver.Resolve(order, targetCountryIso2, "CZK", "CZ", "EUR");

        pickup.OrderId = order.Id;
        pickup.ShippingMethodId = shippingMethodId;
        pickup.Status = PickupPointStatus.LinkedToNopOrder;
        pickup.ShippingPrice = order.OrderShippingInclTax;
        pickup.Currency = currency;
        pickup.UseCashOnDelivery = isCashOnDeliveryPaymentMethod;
        // The amount is the full order total, and it is stored even when cash on delivery is not
        // used.
        pickup.CashOnDeliveryAmount = order.OrderTotal;
        // Each unit without a weight counts as 1 and weights are multiplied by quantity, e.g. single
        // units weighing 2.5, null and 0.4 sum to 3.9.
        pickup.Weight = orderItems.Sum(i => (i.ItemWeight ?? 1) * i.Quantity);
        pickup.Length = dimensions.Length;
        pickup.Width = dimensions.Width;
        pickup.Height = dimensions.Height;
        // The note is cleared, and explicit dimensions are switched on to go with the calculated
        // size.
        pickup.Note = "";
        pickup.SpecifyDimensions = true;
        await _pickupRepository.UpdateAsync(pickup);
    }
}
