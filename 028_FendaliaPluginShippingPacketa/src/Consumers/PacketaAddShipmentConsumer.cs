/*
 * Turns a newly inserted store shipment into a Packeta packet when the order uses a Packeta
 * shipping method. It first checks the method, the store-scoped PacketaSettings and the API
 * credentials, then loads the order and the newest Packeta record still linked to it. From that
 * record, the customer and the order it builds the SOAP packet attributes and calls
 * createPacketAsync. On success the returned packet id becomes the shipment's tracking number, the
 * Packeta record moves to ReceivedData, the order is set to Processing and an event row is stored.
 * Failures are logged and shown to the admin as error notifications.
 */
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Fendalia.Plugin.Shipping.Packeta.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Models.Enums;
using Fendalia.Plugin.Shipping.Packeta.Services;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Configuration;
using System.Data.Common;
using System.ServiceModel;
using PacketaSoapService;

namespace Fendalia.Plugin.Shipping.Packeta.Consumers;

/// <summary>
/// EntityInsertedEventConsumer <see cref="Nop.Core.Domain.Shipping.Shipment" />.
/// Used to when "Ship" is clicked in order detail
/// </summary>
public class PacketaAddShipmentConsumer : IConsumer<EntityInsertedEvent<Nop.Core.Domain.Shipping.Shipment>>
{
    private readonly IRepository<PacketaShipment> _packetaShipmentRepository;
    private readonly IOrderService _orderService;
    private readonly ICustomerService _customerService;
    private readonly IShipmentService _shipmentService;
    private readonly ILogger _logger;
    private readonly INotificationService _notificationService;
    private readonly IPacketaShippingOptionService _packetaShippingOptionService;
    private readonly IStoreContext _storeContext;
    private readonly IPacketaShipmentService _packetaShipmentService;
    private readonly ISettingService _settingService;
    /// <summary>
    /// Fixed description stored on the event row written after a packet has been created.
    /// </summary>
    private readonly string _shipmentCreatedStatusDesc = "The shipment was sent to Packeta to proccess the request.";

    public PacketaAddShipmentConsumer(
        IRepository<PacketaShipment> packetaShipmentRepository,
        IOrderService orderService,
        ICustomerService customerService,
        IShipmentService shipmentService,
        ISettingService settingService,
        ILogger logger,
        INotificationService notificationService,
        IPacketaShippingOptionService packetaShippingOptionService,
        IStoreContext storeContext,
        IPacketaShipmentService packetaShipmentService)
    {
        this._packetaShipmentRepository = packetaShipmentRepository;
        this._orderService = orderService;
        this._customerService = customerService;
        this._shipmentService = shipmentService;
        this._logger = logger;
        this._notificationService = notificationService;
        this._packetaShippingOptionService = packetaShippingOptionService;
        _storeContext = storeContext;
        _packetaShipmentService = packetaShipmentService;
        _settingService = settingService;
    }

    /// <summary>
    /// The guards run from cheapest to most costly. Most of them return without any message; only
    /// missing API credentials show a warning to the admin.
    /// </summary>
    public async Task HandleEventAsync(EntityInsertedEvent<Nop.Core.Domain.Shipping.Shipment> eventMessage)
    {
        var shipment = eventMessage.Entity;

        if (shipment == null) return;

        if (!(await _packetaShippingOptionService.IsPacketaShippingMethodByOrderIdAsync(shipment.OrderId))) return;

        // Settings are read for the store scope chosen in the admin, so a per-store configuration
        // overrides the shared values.
        var storageScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(storageScope);

        if (!settings.ShippingEnabled) return;

        if (string.IsNullOrEmpty(settings.ApiKey) || string.IsNullOrEmpty(settings.ApiPassword) || string.IsNullOrEmpty(settings.ApiUrl))
        {
            _notificationService.WarningNotification("Packeta: Missing configuration, data was not sent to Packeta API. Manual shipment processing required.", true);
            return;
        }

        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);

        if (order is null || string.IsNullOrEmpty(order.ShippingMethod)) return;

        try
        {
            var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            var products = await _orderService.GetOrderItemsAsync(order.Id);

            // Only records still in LinkedToNopOrder are considered, newest first. A record that
            // has already been sent is in ReceivedData and is skipped, so a second shipment on the
            // same order sends nothing unless a newer linked record exists.
            var packetaShipment = await _packetaShipmentRepository.Table
                .Where(p => p.OrderId == order.Id && p.Status == PacketaPickupStatus.LinkedToNopOrder)
                .OrderByDescending(p => p.CreatedOnUtc)
                .FirstOrDefaultAsync();
            
            // A pickup point id must parse as an unsigned integer, because the carrier field
            // addressId is unsigned; otherwise nothing is sent and no message is shown.
            if (packetaShipment == null || !packetaShipment.OrderId.HasValue || (!uint.TryParse(packetaShipment.PickupPointId, out var pickupPointId) && packetaShipment.IsPickupPoint))
            {
                return;
            }

            // The SOAP client is built for each event from the configured URL over HTTPS.
            // MaxReceivedMessageSize is raised to Int32.MaxValue so that large responses are not
            // rejected.
            BasicHttpsBinding settings2 = new BasicHttpsBinding();
            settings2.MaxReceivedMessageSize = 2147483647;
            var endPoint = new EndpointAddress(settings.ApiUrl);
            var pws = new PacketeryClient(settings2, endPoint);

            // Stored dimensions are converted to millimetres first, because the SOAP size fields
            // are unsigned integers. A negative value makes Convert.ToUInt32 throw
            // OverflowException, which the outer catch logs.
            var dims = ShippingDimensionHelper.ToMillimeters(new PackageDimensions
            { 
                Length = packetaShipment.Length, 
                Width = packetaShipment.Width, 
                Height = packetaShipment.Height 
            });

            var Size = new Size()
            {
                length = Convert.ToUInt32(dims.Length),
                width = Convert.ToUInt32(dims.Width),
                height = Convert.ToUInt32(dims.Height),
            };

            // cod stays null unless cash on delivery is used. Otherwise it is rounded to whole
            // units with Math.Round's default banker's rounding, so 150.5 gives 150 and 151.5
            // gives 152. eshop falls back to the store company name only when ShopIdentifier is
            // null, not when it is empty.
            var PacketAttributes = new PacketAttributes()
            {
                number = packetaShipment.OrderId.ToString(),
                // cod can be null if not COD
                cod = packetaShipment.UseCashOnDelivery ? Math.Round(packetaShipment.CashOnDeliveryAmount, 0) : null,
                name = customer.FirstName,
                surname = customer.LastName,
                eshop = settings.ShopIdentifier ?? _storeContext.GetCurrentStore().CompanyName,
                email = customer.Email,
                phone = customer.Phone,
                city = packetaShipment.City,
                zip = packetaShipment.Zip, 
                currency = order.CustomerCurrencyCode,
                value = order.OrderTotal,
                weight = packetaShipment.Weight,
                note = packetaShipment.Note,
                size = Size
            };

            // For a pickup point, the id parsed in the guard above becomes addressId and the
            // street is sent unchanged. For home delivery, AddressHelper splits the street into
            // street and house number, and addressId is set to a fixed carrier value.
            if (packetaShipment.IsPickupPoint)
            {
                PacketAttributes.addressId = pickupPointId;
                PacketAttributes.street = packetaShipment.Street;
            }
            else
            {
                var address = AddressHelper.SplitStreetAndNumber(packetaShipment.Street);
                PacketAttributes.street = address.Item1;
                PacketAttributes.houseNumber = address.Item2;
                PacketAttributes.addressId = 106;
            }

            // Only ApiPassword is sent with the request. If the call fails, the error is shown and
            // logged and nothing local is changed, so the record stays LinkedToNopOrder and the
            // shipment gets no tracking number.
            string packetId;
            try
            {
                var response = await pws.createPacketAsync(settings.ApiPassword, PacketAttributes);
                packetId = response.createPacketResult.id;
            }
            catch (Exception ex)
            {
                _notificationService.ErrorNotification("Packeta - Chyba při volání Packeta API, doprava byla odebrána. Chyba: " + ex.Message, true);
                await _logger.ErrorAsync("Packeta - Chyba při createPacketAsync", ex);
                return;
            }

            // An empty packet id leaves every record untouched and shows no message.
            if (!string.IsNullOrEmpty(packetId))
            {
                // Update sister NOP Shipment for Admin UI
                var nopShipment = shipment;
                // This is the inserted shipment itself, already checked for null at the top, so
                // this branch always runs.
                if (nopShipment != null)
                {
                    nopShipment.TotalWeight = packetaShipment.Weight;
                    nopShipment.TrackingNumber = packetId;
                    // Link explicitly
                    packetaShipment.ShipmentId = nopShipment.Id;
                    await _shipmentService.UpdateShipmentAsync(nopShipment);
                }

                packetaShipment.PacketaPacketId = packetId;
                packetaShipment.Status = PacketaPickupStatus.ReceivedData;
                await _packetaShipmentRepository.UpdateAsync(packetaShipment);

                // Update Order status
                order.OrderStatus = OrderStatus.Processing;
                await _orderService.UpdateOrderAsync(order);

                // The event is stored with the DataSentToPacketa code, even though the record
                // itself was moved to ReceivedData above.
                var shipmentEvent = new PacketaShipmentEvent
                {
                    PacketaShipmentId = packetaShipment.Id,
                    NopShipmentId = shipment.Id,
                    StatusCode = nameof(PacketaPickupStatus.DataSentToPacketa),
                    EventDesc = _shipmentCreatedStatusDesc,
                    Location = "",
                    CreatedOnUtc = DateTime.UtcNow
                };

                await _packetaShipmentService.AddPacketaShipmentEventAsync(shipmentEvent);
            }
        }
        catch (Exception ex)
        {
            // This also catches failures that happen after the packet was created at Packeta. In
            // that case the carrier holds the packet while the local updates may be only partly
            // saved.
            await _logger.ErrorAsync("Packeta - Obecná chyba při vytváření zásilky (ShipmentConsumer)", ex);
            _notificationService.ErrorNotification("Chyba při vytváření zásilky: " + ex.Message, true);
        }
    }
}
