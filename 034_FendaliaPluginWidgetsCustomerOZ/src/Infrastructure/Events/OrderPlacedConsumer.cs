/*
 * After an order is placed, copies the id stored in the session under the configured key into the
 * order's custom values and saves the order, so an order placed while switched carries the
 * representative's id. It returns without changes when the order is null, the key setting is
 * blank, there is no HTTP session, or the session holds no value. Existing custom values are read
 * back, the new entry is added or overwritten, and the whole set is serialized into
 * CustomValuesXml again.
 */
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Settings;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Payments;
using System;
using Nop.Services.Customers;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Events
{
    class OrderPlacedConsumer : IConsumer<OrderPlacedEvent>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<SalesRepresentative> _customerExtenderRepository;
        private readonly IOrderService _orderService;
        private readonly ISettingService _settingService;
        private readonly IPaymentService _paymentService;

        public OrderPlacedConsumer(
            IHttpContextAccessor httpContextAccessor,
            IRepository<SalesRepresentative> customerExtenderRepository,
            IOrderService orderService,
            ISettingService settingService,
            IPaymentService paymentService)
        {
            _httpContextAccessor = httpContextAccessor;
            _customerExtenderRepository = customerExtenderRepository;
            _orderService = orderService;
            _settingService = settingService;
            _paymentService = paymentService;
        }

        public async System.Threading.Tasks.Task HandleEventAsync(OrderPlacedEvent eventMessage)
        {
            var order = eventMessage.Order;
            if (order == null) return;

            var settings = await _settingService.LoadSettingAsync<CustomerOzSettings>();
            var ozErpIdKey = settings?.OzCustomerIdKey;

            if (string.IsNullOrWhiteSpace(ozErpIdKey))
                return;

            // HttpContext is null when no request is in progress; session is then null and the
            // handler returns below.
            var session = _httpContextAccessor.HttpContext?.Session;
            
            var ozCustomerIdString = session?.GetString(ozErpIdKey);
            if (string.IsNullOrWhiteSpace(ozCustomerIdString)) return;

            string ozRepSalesProfileExtention = ozCustomerIdString;

            if (string.IsNullOrWhiteSpace(ozRepSalesProfileExtention))
                return;

            // The payment request only carries CustomValues here, so the payment service can
            // serialize them in its usual format.
            ProcessPaymentRequest processPaymentRequest = new ProcessPaymentRequest();
            var values = _paymentService.DeserializeCustomValues(order);
            if (values != null)
                foreach (KeyValuePair<string, object> kvp in values)
                    processPaymentRequest.CustomValues[kvp.Key] = kvp.Value;

            // Assigning by key replaces an existing entry of the same name instead of adding a
            // second one.
            processPaymentRequest.CustomValues[ozErpIdKey] = ozRepSalesProfileExtention;

            order.CustomValuesXml = _paymentService.SerializeCustomValues(processPaymentRequest);

            // Saves the changed custom values on the order that was already placed.
            await _orderService.UpdateOrderAsync(order);
        }
    }
}
