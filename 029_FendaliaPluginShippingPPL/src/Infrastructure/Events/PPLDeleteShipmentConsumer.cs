/*
 * Reacts to the deletion of a nopCommerce shipment by cancelling the linked PPL shipment and
 * returning the PPL record to LinkedToNopOrder. HandleEventAsync skips non-PPL orders, missing API
 * configuration, and records that lack a carrier shipment number or batch id, and then calls
 * CancelShipmentAsync. On success the order goes back to Pending and the record's submission
 * fields are cleared, so the add-shipment consumer can submit it again. On failure nothing local
 * changes, and an error is logged and shown.
 */
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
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
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Events
{
    public class PPLDeleteShipmentConsumer : IConsumer<EntityDeletedEvent<Shipment>>
    {
        private readonly IRepository<PPLShipment> _pplShipmentRepo;
        private readonly IOrderService _orderService;
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        private readonly IPPLApiService _pplapiService;
        private readonly IStoreContext _storeContext;
        private readonly ISettingService _settingService;
        private readonly IPPLShippingOptionService _shippingOptionService;

        public PPLDeleteShipmentConsumer(
            IRepository<PPLShipment> PPLShipmentRepo,
            IOrderService orderService,
            ILogger logger,
            INotificationService notificationService,
            IPPLApiService pplApiService,
            IStoreContext storeContext,
            ISettingService settingService,
            IPPLShippingOptionService shippingOptionService
        )
        {
            _pplShipmentRepo = PPLShipmentRepo;
            _orderService = orderService;
            _logger = logger;
            _notificationService = notificationService;
            _pplapiService = pplApiService;
            _storeContext = storeContext;
            _settingService = settingService;
            _shippingOptionService = shippingOptionService;
        }

        public async Task HandleEventAsync(EntityDeletedEvent<Shipment> eventMessage)
        {
            var shipment = eventMessage.Entity;
            if (shipment == null)
            {
                return;
            }

            // Checked before the settings load, so deletions of other carriers' shipments return
            // without any notification.
            if (!await _shippingOptionService.IsPPLShippingMethodByOrderIdAsync(shipment.OrderId))
            {
                return;
            }

            var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeId);

            if (string.IsNullOrEmpty(settings.ApiUrl)
                || string.IsNullOrEmpty(settings.ClientID)
                || string.IsNullOrEmpty(settings.ClientSecret))
            {
                _notificationService.WarningNotification(
                    $"{PPLDefaults.ShippingMethodName}: Missing configuration, data was not sent to {PPLDefaults.ShippingMethodName} API. Manual shipment processing required.");
                return;
            }

            //Find first ppl shipment with given shipmentId.
            var pplShipment = await _pplShipmentRepo.Table
                .Where(p => p.ShipmentId == shipment.Id
                            && (p.Status == PickupPointStatus.OrderCreatedByPPL
                                || p.Status == PickupPointStatus.PackageSentToPPL
                                || p.Status == PickupPointStatus.AcceptedByPPL))
                .FirstOrDefaultAsync();

            // Both the carrier shipment number and the batch id must be present, although the
            // cancel call sends only the carrier number.
            if (pplShipment == null
                || string.IsNullOrEmpty(pplShipment.CarrierShipmentId)
                || string.IsNullOrEmpty(pplShipment.PPLBatchId))
            {
                return;
            }

            //Cancel ppl shipment
            var cancelResult = await _pplapiService.CancelShipmentAsync(pplShipment.CarrierShipmentId);

            // A failed cancel returns before any local change, so the order status and the PPL
            // record still describe the submitted shipment.
            if (!cancelResult.Success)
            {
                await _logger.ErrorAsync(
                    $"{PPLDefaults.ShippingMethodName}: Error cancelling shipment",
                    new Exception(cancelResult.ErrorMessage));
                _notificationService.ErrorNotification(
                    $"{PPLDefaults.ShippingMethodName} storno selhalo: {cancelResult.ErrorMessage}");
                return;
            }

            //Update nopcommerce order status to pending
            var order = await _orderService.GetOrderByIdAsync(pplShipment.OrderId ?? 0);
            if (order != null)
            {
                order.OrderStatus = OrderStatus.Pending;
                await _orderService.UpdateOrderAsync(order);
            }

            // Clearing these fields reverses what the add consumer sets on success. With no batch
            // id stored, the next shipment insert for this order creates a fresh PPL batch.
            pplShipment.Status = PickupPointStatus.LinkedToNopOrder;
            pplShipment.PPLBatchId = null;
            pplShipment.ShipmentId = null;
            pplShipment.CarrierShipmentId = null;
            pplShipment.CarrierShipmentCreatedOnUtc = null;
            await _pplShipmentRepo.UpdateAsync(pplShipment);
            _notificationService.SuccessNotification(
                $"{PPLDefaults.ShippingMethodName} zásilka byla úspěšně zrušena");
        }
    }
}
