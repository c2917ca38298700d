/*
 * Reacts to each newly inserted nopCommerce shipment by sending it to Geis when the order uses a
 * Geis shipping method and the plugin settings for the order's store are enabled and complete. It
 * takes the newest draft GeisShipment already linked to the order and builds an export request
 * from the shipment, order, draft, sender address and settings. It then calls the Geis SOAP API
 * and treats the returned pack number as the carrier's identifier. That number becomes the
 * shipment's tracking number, the draft moves to PendingExport, the order to Processing, and a
 * status event is recorded. Drafts written at checkout start in status None, and this consumer
 * only picks up ones already in LinkedToNopOrder.
 */
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Fendalia.Plugin.Shipping.Geis.Services;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Messages;
using Nop.Services.Directory;
using Fendalia.Nop.Shipping.Core.Enums;
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Nop.Shipping.Helpers;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.Geis.Consumers;

/// <summary>
/// nopCommerce's event publisher calls HandleEventAsync for every Shipment insert, so every early
/// return below leaves the shipment exactly as the admin created it.
/// </summary>
public class GeisAddShipmentConsumer : IConsumer<EntityInsertedEvent<Shipment>>
{
    #region Fields

    private readonly IRepository<GeisShipment> _geisShipmentRepository;
    private readonly IGeisShippingOptionService _geisShippingOptionService;
    private readonly IGeisSoapApiService _geisSoapApiService;
    private readonly IGeisShipmentAdminService _geisShipmentAdminService;
    private readonly IGeisShipmentStatusService _geisShipmentStatusService;
    private readonly IOrderService _orderService;
    private readonly IShipmentService _shipmentService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ILogger _logger;
    private readonly ICustomerService _customerService;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly INotificationService _notificationService;
    private readonly IEmailAccountService _emailAccountService;
    private readonly IGeisExportRequestBuilder _geisExportRequestBuilder;

    /// <summary>
    /// Fixed text stored as EventDesc on the status event written after a successful export.
    /// </summary>
    private readonly string _shipmentCreatedStatusDesc = "The shipment was sent to Geis to proccess the request.";

    #endregion
    #region Ctor
    public GeisAddShipmentConsumer(
        IRepository<GeisShipment> geisShipmentRepository,
        IGeisShippingOptionService geisShippingOptionService,
        IGeisSoapApiService geisApiService,
        IGeisShipmentAdminService geisShipmentService,
        IGeisShipmentStatusService geisShipmentStatusService,
        IOrderService orderService,
        IShipmentService shipmentService,
        ISettingService settingService,
        IStoreContext storeContext,
        ILogger logger,
        ICustomerService customerService,
        IAddressService addressService,
        ICountryService countryService,
        INotificationService notificationService,
        IEmailAccountService emailAccountService,
        IGeisExportRequestBuilder geisExportRequestBuilder)
    {
        _geisShipmentRepository = geisShipmentRepository;
        _geisShippingOptionService = geisShippingOptionService;
        _geisSoapApiService = geisApiService;
        _geisShipmentAdminService = geisShipmentService;
        _geisShipmentStatusService = geisShipmentStatusService;
        _orderService = orderService;
        _shipmentService = shipmentService;
        _settingService = settingService;
        _storeContext = storeContext;
        _logger = logger;
        _customerService = customerService;
        _addressService = addressService;
        _countryService = countryService;
        _notificationService = notificationService;
        _emailAccountService = emailAccountService;
        _geisExportRequestBuilder = geisExportRequestBuilder;
    }
    #endregion
    #region Methods

    /// <summary>
    /// Handle entity inserted event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(EntityInsertedEvent<Shipment> eventMessage)
    {
        var shipment = eventMessage.Entity;
        if (shipment == null)
            return;

        // Orders shipped by other carriers leave here before any Geis settings are read.
        var isGeisOrder = await _geisShippingOptionService.IsGeisShippingMethodByOrderIdAsync(shipment.OrderId);
        if (!isGeisOrder)
            return;

        // Settings are loaded for the order's store, not the admin's store scope.
        var storeScope = (await _orderService.GetOrderByIdAsync(shipment.OrderId))?.StoreId
            ?? await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // If the order cannot be loaded, the store id is null and the active admin store scope is
        // used instead.
        var settings = await _settingService.LoadSettingAsync<GeisSettings>(storeScope);

        if (!settings.ShippingEnabled)
            return;

        // If the API URL, client code or password is empty, the admin gets a warning, nothing is
        // sent, and the shipment keeps no tracking number.
        if (string.IsNullOrEmpty(settings.ApiUrl) || string.IsNullOrEmpty(settings.ClientCode) ||
            string.IsNullOrEmpty(settings.ClientPassword))
        {
            _notificationService.WarningNotification("Geis: Missing configuration, data was not sent to Geis API. Manual shipment processing required.");
            return;
        }

        // If the order is missing or has no shipping method name, the handler stops silently with
        // no notification.
        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
        if (order == null || string.IsNullOrEmpty(order.ShippingMethod))
            return;

        // Only the newest draft already in status LinkedToNopOrder and tied to this order is used; if
        // none exists the shipment is left untouched and no message is shown.
        var GeisShipment = await _geisShipmentRepository.Table
            .Where(p => p.OrderId == order.Id && p.Status == PickupStatus.LinkedToNopOrder)
            .OrderByDescending(p => p.CreatedOnUtc)
            .FirstOrDefaultAsync();

        if (GeisShipment == null || !GeisShipment.OrderId.HasValue)
            return;

        // This call sits outside the try block, so an exception from it goes to the event
        // publisher instead of the log-and-notify handler below.
        var senderAddress = await _geisShipmentAdminService.GetNopDefaultSenderAddressAsync();

        try
        {
            var exportRequest = await _geisExportRequestBuilder.BuildAsync(
                shipment,
                order,
                GeisShipment,
                senderAddress,
                settings);

            // A null, empty or whitespace pack number ends the handler with an error notice before
            // anything is saved. The shipment, draft and order stay unchanged.
            var packNumber = await _geisSoapApiService.InsertExportAndGetPackNumberAsync(exportRequest);
            if (string.IsNullOrWhiteSpace(packNumber))
            {
                _notificationService.ErrorNotification("Geis: InsertExport returned empty pack number.");
                return;
            }

            // The saves run in sequence: shipment, then draft, then order, then event. If a later
            // step throws, the earlier saves stay in place and the catch only logs and notifies.
            shipment.TrackingNumber = packNumber;
            await _shipmentService.UpdateShipmentAsync(shipment);

            GeisShipment.CarrierShipmentId = packNumber;
            GeisShipment.ShipmentId = shipment.Id;
            // PendingExport moves the draft past LinkedToNopOrder, so a second shipment on the same order
            // will not find it again.
            GeisShipment.Status = PickupStatus.PendingExport;
            await _geisShipmentRepository.UpdateAsync(GeisShipment);

            // The order is set to Processing whatever status it had before.
            order.OrderStatus = OrderStatus.Processing;
            await _orderService.UpdateOrderAsync(order);

            // StatusCode is the numeric value of PendingExport written as text, Location is the
            // sender's city, and CarrierShipmentId receives the draft's own Id rather than the
            // pack number.
            await _geisShipmentStatusService.AddGeisShipmentEventAsync(new GeisShipmentEvent
            {
                CarrierShipmentId = GeisShipment.Id,
                NopShipmentId = shipment.Id,
                StatusCode = ((int)PickupStatus.PendingExport).ToString(),
                EventDesc = _shipmentCreatedStatusDesc,
                Location = senderAddress.City,
                CreatedOnUtc = DateTime.UtcNow,
            });
        }
        catch (Exception ex)
        {
            // The exception is logged in full, and its message is also shown to the admin in the
            // notification.
            await _logger.ErrorAsync("Geis G-Service - error creating export", ex);
            _notificationService.ErrorNotification("Geis: Error creating shipment - " + ex.Message);
        }
    }
    #endregion
}
