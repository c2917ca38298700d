/*
 * When an order is placed with a Packeta shipping method, finds the customer's newest shipment in
 * Created status and fills it from the order. It copies the order and method ids, shipping price,
 * currency, cash-on-delivery flag and amount, total weight and package dimensions, then marks the
 * shipment LinkedToNopOrder and saves it. Settings are loaded for the current store. If the order
 * has no shipping method, the method is not a Packeta one, or the customer has no Created
 * shipment, nothing is written.
 */
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.Packeta.Services.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Nop.Core;
using Nop.Services.Shipping;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Nop.Shipping.Helpers;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Events;

public class PacketaOrderPlacedConsumer : IConsumer<OrderPlacedEvent>
{
    private readonly IRepository<PacketaShipment> _pickupRepository;
    private readonly IPacketaShippingOptionService _optionService;
    private readonly IOrderService _orderService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    public PacketaOrderPlacedConsumer(IRepository<PacketaShipment> pickupRepository,
        IPacketaShippingOptionService optionService,
        IOrderService orderService,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _pickupRepository = pickupRepository;
        _optionService = optionService;
        _orderService = orderService;
        _storeContext = storeContext;
        _settingService = settingService;
    }

    public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
    {
        var order = eventMessage.Order;

        if (string.IsNullOrEmpty(order.ShippingMethod))
            return;

        if (!await _optionService.IsPacketaShippingMethodAsync(order.ShippingMethod))
            return;

        var store = await _storeContext.GetCurrentStoreAsync();
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

        // Takes only the most recently created Created row; any older Created rows for the same
        // customer stay unlinked.
        var pickup = await _pickupRepository.Table
            .Where(p => p.CustomerId == order.CustomerId && p.Status == PacketaPickupStatus.Created).OrderByDescending(p => p.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (pickup is null)
            return;

        var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
        var items = new List<GetShippingOptionRequest.PackageItem>();

        foreach (var orderItem in orderItems)
        {
            // Items whose product cannot be found are left out of the dimension calculation,
            // though the weight sum below still counts them.
            var product = await _orderService.GetProductByOrderItemIdAsync(orderItem.Id);
            if(product != null) 
                items.Add(new GetShippingOptionRequest.PackageItem(null, product, orderItem.Quantity));
        }

        // Compares the order's payment method with the configured cash-on-delivery method after
        // trimming both and ignoring case.
        var isCashOnDeliveryPaymentMethod = string.Equals(order.PaymentMethodSystemName?.Trim(), settings.CashOnDeliveryPaymentMethod?.Trim(), System.StringComparison.InvariantCultureIgnoreCase);
        // The settings' default length, width and height are passed to the helper together with
        // the collected items.
        var dimensions = ShippingDimensionHelper.CalculatePackageDimensionsAsync(items, settings.DefaultLength, settings.DefaultWidth, settings.DefaultHeight);

        // Becomes 0 when no option matches the order's public method name; the target country then
        // stays null.
        var shippingMethodId = await _optionService.GetIdByPublicNameAsync(order.ShippingMethod) ?? 0;

        string? optionTargetIso2 = null;
        if (shippingMethodId > 0)
            optionTargetIso2 = (await _optionService.GetByIdAsync(shippingMethodId))?.TargetCountryIso2;

        // The resolver picks the shipment currency from the order and the option's target country,
        // and the three literals are passed as its remaining arguments.
        var shipmentCurrency = ShipmentCurrencyResolver.Resolve(
            order,
            optionTargetIso2,
            "CZK",
            "CZ",
            "EUR");
        
        pickup.OrderId = order.Id;
        pickup.ShippingMethodId = shippingMethodId;
        pickup.Status = PacketaPickupStatus.LinkedToNopOrder;
        pickup.ShippingPrice = order.OrderShippingInclTax;
        pickup.Currency = shipmentCurrency;
        pickup.UseCashOnDelivery = isCashOnDeliveryPaymentMethod;
        // Set to the full order total whether or not cash on delivery applies; the flag above
        // decides whether it is used.
        pickup.CashOnDeliveryAmount = order.OrderTotal;
        // A unit with no recorded weight counts as 1, so two such units plus one of 2.5 give 4.5.
        pickup.Weight = orderItems.Sum(i => (i.ItemWeight ?? decimal.One) * i.Quantity);
        pickup.Length = dimensions.Length;
        pickup.Width = dimensions.Width;
        pickup.Height = dimensions.Height;
        pickup.Note = string.Empty;
        // Whether dimensions are sent is taken from the store settings, not decided per order.
        pickup.SpecifyDimensions = settings.UseDimensions;
        
        await _pickupRepository.UpdateAsync(pickup, true);
    }
}
