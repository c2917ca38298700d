/*
 * Links a carrier shipment record to a newly placed order when the order uses one of the plugin's
 * shipping options. The handler picks the customer's newest shipment that is still in Created
 * status. It fills that shipment with order data: shipping price, a currency from
 * ShipmentCurrencyResolver, cash-on-delivery fields, total weight, and package dimensions based on
 * the store's PPLSettings. It then moves the shipment to LinkedToNopOrder and saves it through the
 * repository.
 */
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.PPL.Services.Helpers;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using static Nop.Services.Shipping.GetShippingOptionRequest;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Events
{
    /// <summary>
    /// Represents a consumer for handling order placed events related to PPL shipping.
    /// </summary>
    public class PPLOrderPlacedConsumer : IConsumer<OrderPlacedEvent>
    {
        /// <summary>
        /// Repository of PPLShipment rows; the handler both queries and updates shipments through
        /// it.
        /// </summary>
        private readonly IRepository<PPLShipment> _pickupRepository;
        private readonly IPPLShippingOptionService _optionService;
        private readonly IOrderService _orderService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="PPLOrderPlacedConsumer"/> class.
        /// </summary>
        /// <param name="shipmentRepository">Repository for pickup operations.</param>
        /// <param name="optionService">Service for PPL shipping options.</param>
        /// <param name="orderService">Service for order operations.</param>
        /// <param name="settingService">Service for application settings.</param>
        public PPLOrderPlacedConsumer(
            IRepository<PPLShipment> shipmentRepository,
            IPPLShippingOptionService optionService,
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

        /// <summary>
        /// Handles the event when an order is placed, updating the associated PPL pickup point.
        /// </summary>
        /// <param name="eventMessage">The event message containing the order details.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
        {
            var order = eventMessage.Order;

            // An order without a shipping method cannot match a carrier option, so no lookup is
            // made.
            if (string.IsNullOrEmpty(order.ShippingMethod))
                return;

            var isPPLShipping = await _optionService.IsPPLShippingMethodAsync(order.ShippingMethod);
            if (!isPPLShipping)
                return;

            // Takes the newest shipment of this customer that is still in Created status. Setting
            // LinkedToNopOrder below keeps the same row from being picked again for a later order.
            var pickup = await _pickupRepository.Table
                .Where(p => p.CustomerId == order.CustomerId && p.Status == PickupPointStatus.Created)
                .OrderByDescending(p => p.CreatedOnUtc)
                .FirstOrDefaultAsync();

            // Without a pending shipment there is nothing to link, so the order is left untouched.
            if (pickup == null)
                return;

            var store = await _storeContext.GetCurrentStoreAsync();
            // Settings are loaded for the current store, so the default dimensions and the
            // cash-on-delivery method name can differ per store.
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(store.Id);
            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
            var items = new List<PackageItem>();

            foreach (var orderItem in orderItems)
            {
                var product = await _orderService.GetProductByOrderItemIdAsync(orderItem.Id);
                // Order items whose product cannot be found are left out of the dimension
                // calculation, but they still count in the weight sum below.
                if (product != null)
                    items.Add(new PackageItem(null, product, orderItem.Quantity));
            }

            // Both names are trimmed and compared ignoring case, so surrounding spaces or a
            // different letter case do not prevent a match; two null values also compare equal.
            bool isCashOnDeliveryPaymentMethod =
                      string.Equals(order.PaymentMethodSystemName?.Trim(), settings.CashOnDeliveryPaymentMethod?.Trim(), StringComparison.InvariantCultureIgnoreCase);

            // The helper receives the item list together with the store's default length, width
            // and height, and its result supplies the three dimensions stored below.
            var dimensions = ShippingDimensionHelper.CalculatePackageDimensionsAsync(items, settings.DefaultLength, settings.DefaultWidth, settings.DefaultHeight);
            // get shippingMethodId from ShippingMethod
            var shippingMethodId = (await _optionService.GetIdByPublicNameAsync(order.ShippingMethod)) ?? 0;

            // Resolve target country ISO2 from the shipping option
            var targetCountryIso2 = (shippingMethodId > 0 ? (await _optionService.GetByIdAsync(shippingMethodId))?.TargetCountryIso2 : null);

            // The resolver receives the order, the option's target country (null when the option
            // id came out as 0) and the fixed codes CZK, CZ and EUR; the selection rule lives
            // inside the resolver.
            var targetCurrency = ShipmentCurrencyResolver.Resolve(
                order,
                targetCountryIso2,
                "CZK",
                "CZ",
                "EUR"
            );

            // update the shipment
            pickup.OrderId = order.Id;
            // This is 0 when no option matched the order's shipping method name, because the
            // lookup result falls back to 0.
            pickup.ShippingMethodId = shippingMethodId;
            pickup.Status = PickupPointStatus.LinkedToNopOrder;
            pickup.ShippingPrice = order.OrderShippingInclTax;
            pickup.Currency = targetCurrency;
            pickup.UseCashOnDelivery = isCashOnDeliveryPaymentMethod;
            // The whole order total is stored as the amount to collect, and it is set even when
            // UseCashOnDelivery is false.
            pickup.CashOnDeliveryAmount = order.OrderTotal;
            // A missing item weight counts as 1 per unit. For example, a line of 2 units at 0.5
            // and a line of 3 units without a weight give 2*0.5 + 3*1 = 4.
            pickup.Weight = orderItems.Sum(i => (i.ItemWeight ?? 1) * i.Quantity);
            pickup.Length = dimensions.Length;
            pickup.Width = dimensions.Width;
            pickup.Height = dimensions.Height;
            pickup.Note = string.Empty;
            // Dimensions are marked as specified because the helper result has just been written
            // into all three.
            pickup.SpecifyDimensions = true;

            // A single update saves every change above, including the move out of Created status.
            await _pickupRepository.UpdateAsync(pickup);
        }
    }
}
