/*
 * Cancels the matching Geis carrier parcel when a nopCommerce shipment is deleted, then rolls back
 * local state. The handler checks that the order ships with Geis and loads the store-scoped Geis
 * settings. It then finds the local GeisShipment record for the shipment and sends one SOAP delete
 * request. Only after the carrier confirms the cancellation does it set the order back to Pending
 * and detach the record. Each failure stops the handler early and is reported through an admin
 * notification, and a carrier refusal is also logged.
 */
using GServiceProd;
using Fendalia.Nop.Shipping.Core.Enums;
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Shipment = Nop.Core.Domain.Shipping.Shipment;

namespace Fendalia.Plugin.Shipping.Geis.Consumers
{
    /// <summary>
    /// Event consumer resolved with its dependencies injected; it reacts only to deletions of
    /// Shipment entities.
    /// </summary>
    public class GeisDeleteShipmentConsumer : IConsumer<EntityDeletedEvent<Shipment>>
    {
        /// <summary>
        /// Local records that tie a nop shipment and order to the carrier's shipment number; this
        /// handler both reads and updates them.
        /// </summary>
        private readonly IRepository<GeisShipment> _GeisShipmentRepo;
        private readonly IOrderService _orderService;
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        private readonly IGeisSoapApiService _geisApiSoapService;
        private readonly IStoreContext _storeContext;
        private readonly ISettingService _settingService;
        private readonly IGeisShippingOptionService _shippingOptionService;

        public GeisDeleteShipmentConsumer(
            IRepository<GeisShipment> GeisShipmentRepo,
            IOrderService orderService,
            ILogger logger,
            INotificationService notificationService,
            IGeisSoapApiService geisApiService,
            IStoreContext storeContext,
            ISettingService settingService,
            IGeisShippingOptionService shippingOptionService)
        {
            _GeisShipmentRepo = GeisShipmentRepo;
            _orderService = orderService;
            _logger = logger;
            _notificationService = notificationService;
            _geisApiSoapService = geisApiService;
            _storeContext = storeContext;
            _settingService = settingService;
            _shippingOptionService = shippingOptionService;
        }



        /// <summary>
        /// Runs after the shipment row is gone, so every guard simply returns and the deletion
        /// itself stays in place.
        /// </summary>
        public async Task HandleEventAsync(EntityDeletedEvent<Shipment> eventMessage)
        {
            Shipment shipment = eventMessage.Entity;

            if (shipment == null)
            {
                return;
            }

            // Shipments of orders using other shipping methods are ignored, so other carriers'
            // deletions never reach the Geis API.
            if (!await _shippingOptionService.IsGeisShippingMethodByOrderIdAsync(shipment.OrderId))
            {
                return;
            }


            // Settings are read for the active store scope, so the credentials checked below
            // belong to that store's configuration.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<GeisSettings>(storeScope);

            // All three values are needed for a SOAP call; if any is empty, no request is made and
            // the admin is warned.
            if ((string.IsNullOrEmpty(settings.ApiUrl)) ||
                  (string.IsNullOrEmpty(settings.ClientCode)) ||
                  (string.IsNullOrEmpty(settings.ClientPassword)))
            {

                _notificationService.WarningNotification("Geis: Missing configuration, data was not sent to Geis API. Manual shipment processing required.", true);

                return;
            }

            // Only PendingExport, Error and Canceled records match, so a record already reset to LinkedToNopOrder
            // is never cancelled a second time; only the first match for the shipment is handled.
            var GeisShipmentIdToDelete = await _GeisShipmentRepo.Table.Where(p =>
                  p.ShipmentId == shipment.Id && (
                  p.Status == PickupStatus.PendingExport ||
                  p.Status == PickupStatus.Error ||
                  p.Status == PickupStatus.Canceled)).FirstOrDefaultAsync();

            // A record without a carrier shipment number was never booked with Geis, so there is
            // nothing to cancel remotely.
            if (GeisShipmentIdToDelete == null || string.IsNullOrEmpty(GeisShipmentIdToDelete.CarrierShipmentId))
            {
                return;
            }

            // The request always holds exactly one item, which is why only the first result item
            // is read below.
            var deleteRequest = new DeleteShipmentRequest
            {
                ShipmentsNumbers = new[]
                {
                new DeleteShipmentItem
                {
                    ShipmentNumber = GeisShipmentIdToDelete.CarrierShipmentId
                }
            }
            };

            var deleteResult = await _geisApiSoapService.DeleteShipmentAsync(deleteRequest);

            var deleteItemResult = deleteResult.ShipmentsNumbers.FirstOrDefault();
            // IsStorno false means the carrier did not cancel the parcel; the order and local
            // record are left untouched.
            if (!deleteItemResult.IsStorno)
            {
                await _logger.ErrorAsync("Geis: Error cancelling shipment", new Exception(deleteItemResult.ErrorMessage));
                _notificationService.ErrorNotification("Geis cancel shipment failed: " + deleteItemResult.ErrorMessage, true);
                return;
            }

            // A missing OrderId becomes 0; the null check below covers the case where no order is
            // returned.
            var order = await _orderService.GetOrderByIdAsync(GeisShipmentIdToDelete.OrderId ?? 0);
            if (order != null)
            {
                // With its shipment removed and the parcel cancelled, the order goes back to
                // Pending so it can be shipped again.
                order.OrderStatus = OrderStatus.Pending;
                await _orderService.UpdateOrderAsync(order);
            }

            // Resetting to LinkedToNopOrder and clearing ShipmentId detaches the record from the deleted
            // shipment so the parcel can be booked again later.
            GeisShipmentIdToDelete.Status = PickupStatus.LinkedToNopOrder;
            GeisShipmentIdToDelete.CarrierShipmentId = null;
            GeisShipmentIdToDelete.ShipmentId = null;
            GeisShipmentIdToDelete.CarrierShipmentId = null;
            await _GeisShipmentRepo.UpdateAsync(GeisShipmentIdToDelete, true);
            // Success is reported only after both the carrier cancellation and the local update
            // have completed.
            _notificationService.SuccessNotification("Geis zásilka byla úspěšně zrušena", true);

        }
    }

}
