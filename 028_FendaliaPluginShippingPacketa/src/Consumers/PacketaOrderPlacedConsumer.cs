/*
 * Runs when an order is placed with a Packeta shipping method. It finds the customer's newest
 * PacketaShipment still in Created status, fills it with the order's data and moves it to
 * LinkedToNopOrder. That record must already exist by the time the order is placed; if none is
 * found, nothing changes. Settings for the current store supply the cash-on-delivery payment
 * method, the default box dimensions and whether dimensions are specified.
 */
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Fendalia.Plugin.Shipping.Packeta.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Models.Enums;
using Fendalia.Plugin.Shipping.Packeta.Services;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.Packeta.Consumers;

public class PacketaOrderPlacedConsumer : IConsumer<OrderPlacedEvent>
{
    private readonly IRepository<PacketaShipment> _pickupRepository;
    private readonly IPacketaShippingOptionService _optionService;
    private readonly IOrderService _orderService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    public PacketaOrderPlacedConsumer(
        IRepository<PacketaShipment> pickupRepository,
        IPacketaShippingOptionService optionService,
        IOrderService orderService,
        ISettingService settingService,IStoreContext storeContext)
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
        if(string.IsNullOrEmpty(order.ShippingMethod))
        {
            return;
        }
        if(!await _optionService.IsPacketaShippingMethodAsync(order.ShippingMethod))
        {
            return;
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

        // Newest first: if the customer has several Created records, only the latest is linked and
        // the older ones stay Created.
        var pickup = await _pickupRepository.Table
            .Where(p => p.CustomerId == order.CustomerId && p.Status == PacketaPickupStatus.Created)
            .OrderByDescending(p => p.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (pickup is null)
        {
            return;
        }

        var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
        var items = new List<GetShippingOptionRequest.PackageItem>();

        foreach (var orderItem in orderItems)
        {
            var product = await _orderService.GetProductByOrderItemIdAsync(orderItem.Id);
            // Items whose product cannot be resolved are left out of the dimension calculation but
            // still count in the weight sum below.
            if(product is not null)
            {
                items.Add(
                        new GetShippingOptionRequest.PackageItem(null, product, orderItem.Quantity)
                    );
            }
        }

        // Both names are trimmed and compared without regard to case, so " CashOnDelivery" matches
        // "cashondelivery"; if both are null they also compare equal.
        var isCashOnDeliveryPaymentMethod = string.Equals(
            order.PaymentMethodSystemName?.Trim(),
            settings.CashOnDeliveryPaymentMethod?.Trim(),
            StringComparison.InvariantCultureIgnoreCase);

        var dimensions = ShippingDimensionHelper.CalculatePackageDimensionsAsync(items, settings.DefaultLength, settings.DefaultWidth, settings.DefaultHeight);
        pickup.OrderId = order.Id;
        // Falls back to 0 when the public name resolves to no option id.
        pickup.ShippingMethodId = await _optionService.GetIdByPublicNameAsync(order.ShippingMethod) ?? 0;
        pickup.Status = PacketaPickupStatus.LinkedToNopOrder;
        pickup.ShippingPrice = order.OrderShippingInclTax;
        pickup.Currency = order.CustomerCurrencyCode;
        pickup.UseCashOnDelivery = isCashOnDeliveryPaymentMethod;
        // The whole order total is stored as the COD amount, even when UseCashOnDelivery is false.
        pickup.CashOnDeliveryAmount = order.OrderTotal;
        // Items without a weight count as 1 per unit; for example, weights 2 and null with
        // quantities 3 and 2 give 2*3 + 1*2 = 8.
        pickup.Weight = orderItems.Sum(i => (i.ItemWeight ?? 1) * i.Quantity);
        pickup.Length = dimensions.Length;
        pickup.Width = dimensions.Width;
        pickup.Height = dimensions.Height;
        pickup.Note = string.Empty;
        pickup.SpecifyDimensions = settings.UseDimensions;
        await _pickupRepository.UpdateAsync(pickup);
    }
}
