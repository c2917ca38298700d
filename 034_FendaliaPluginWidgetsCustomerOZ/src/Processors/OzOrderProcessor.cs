/*
 * Handles OrderPlacedEvent. When an order is placed during a switched session, it writes the
 * original customer's ExternalID into the order's custom values. It reads the key name from
 * CustomerOzSettings, then the original customer id from the session under that key, then the
 * ExternalID from the CustomerExtender row with that NOPCCustomerID. It merges that value into the
 * order's existing custom values and saves the order. A null order or any missing or blank piece
 * ends the handler without changes.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Processors
{
    internal class OzOrderProcessor : IConsumer<OrderPlacedEvent>
    {
        #region Constructor

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<CustomerExtender> _customerExtenderRepository;
        private readonly IOrderService _orderService;
        private readonly ISettingService _settingService;
        private readonly IPaymentService _paymentService;

        public OzOrderProcessor(
            IHttpContextAccessor httpContextAccessor,
            IRepository<CustomerExtender> customerExtenderRepository,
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

        #endregion

        #region Methods

        public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
        {
            Order order = eventMessage.Order;

            if (order == null)
                return;

            string customerOzIdKeyName = (await _settingService.LoadSettingAsync<CustomerOzSettings>())?.OzCustomerIdKey;

            if (string.IsNullOrWhiteSpace(customerOzIdKeyName))
                return;

            // This value is set only during a switched session, because SwitchCustomer writes it
            // and SwitchBack removes it.
            string originalOzId = _httpContextAccessor.HttpContext?.Session.GetString(customerOzIdKeyName);

            if (string.IsNullOrWhiteSpace(originalOzId))
                return;

            // The session holds the id as text, so the comparison is done on strings. Example:
            // session value "10" matches the row with NOPCCustomerID 10.
            string externalId = _customerExtenderRepository.Table
                .Where(c => c.NOPCCustomerID.ToString() == originalOzId)
                .Select(c => c.ExternalID)
                .FirstOrDefault();

            if (string.IsNullOrWhiteSpace(externalId))
                return;

            // The request object serves only as a container, so the payment service can serialize
            // the merged values.
            var processPaymentRequest = new ProcessPaymentRequest();
            var customValues = _paymentService.DeserializeCustomValues(order);

            if (customValues != null)
            {
                // Existing custom values are copied first so the entries already on the order are
                // kept.
                foreach (var entry in customValues)
                {
                    processPaymentRequest.CustomValues[entry.Key] = entry.Value;
                }
            }

            // Stored under the session key's name, overwriting any existing entry with that name.
            processPaymentRequest.CustomValues[customerOzIdKeyName] = externalId;

            order.CustomValuesXml = _paymentService.SerializeCustomValues(processPaymentRequest);

            // Persists the rewritten custom values XML.
            await _orderService.UpdateOrderAsync(order);
        }

        #endregion
    }
}
