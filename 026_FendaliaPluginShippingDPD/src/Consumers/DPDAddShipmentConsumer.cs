/*
 * Reacts to each shipment inserted in nopCommerce by registering it with the DPD API, but only if
 * the order uses DPD, DPD is enabled for the order's store, and the API key, client number and API
 * URL are set. It reads the newest DPD shipment record for the order that is still in the
 * after-checkout state. It then merges that record's pickup point, weight and cash-on-delivery
 * data with the order's shipping address and customer, and builds the sender from a default sender
 * address with store fallbacks. When DPD returns a main parcel number, the shipment gets it as
 * tracking number, the DPD record is linked and marked created, an event is stored and the order
 * moves to Processing.
 */
using Nop.Core.Events;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Customers;
using Fendalia.Plugin.Shipping.DPD.Services;
using Nop.Data;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Fendalia.Plugin.Shipping.DPD.Models.DTO;
using Fendalia.Plugin.Shipping.DPD.Models.Enums;
using Fendalia.Plugin.Shipping.DPD.Domain;
using Nop.Services.Configuration;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Messages;
using Fendalia.Plugin.Shipping.DPD.Helpers;

namespace Fendalia.Plugin.Shipping.DPD.Consumers
{
    /// <summary>
    /// Handles every newly inserted nopCommerce shipment and forwards it to the DPD API only when
    /// the order uses the DPD shipping method and the plugin is enabled and configured for the
    /// order's store.
    /// </summary>
    public class DPDAddShipmentConsumer : IConsumer<EntityInsertedEvent<Shipment>>
    {
        #region Fields

        /// <summary>
        /// Holds the DPD records that tie an order to its pickup point, weight, cash-on-delivery
        /// data and, after a successful call, the DPD id and nop shipment id.
        /// </summary>
        private readonly IRepository<DPDShipment> _dpdShipmentRepository;
        private readonly IDPDShippingOptionService _dpdShippingOptionService;
        private readonly IOrderService _orderService;
        private readonly IShipmentService _shipmentService;
        private readonly ISettingService _settingService;
        private readonly IDPDApiService _dpdApiService;
        private readonly IStoreContext _storeContext;
        private readonly ILogger _logger;
        private readonly ICustomerService _customerService;
        private readonly IAddressService _addressService;
        private readonly ICountryService _countryService;
        private readonly INotificationService _notificationService;
        private readonly IDPDShipmentService _dpdShipmentService;

        /// <summary>
        /// Stored as the description of the event that is written once DPD has accepted the
        /// shipment.
        /// </summary>
        private readonly string _shipmentCreatedStatusDesc = $"The shipment was sent to DPD to proccess the request.";

        #endregion

        #region Ctor

        public DPDAddShipmentConsumer(
            IRepository<DPDShipment> dpdShipmentRepository,
            IDPDShippingOptionService dpdShippingOptionService,
            IOrderService orderService,
            IShipmentService shipmentService,
            ISettingService settingService,
            IDPDApiService dpdApiService,
            IStoreContext storeContext,
            ILogger logger,
            ICustomerService customerService,
            IAddressService addressService,
            ICountryService countryService,
            INotificationService notificationService,
            IDPDShipmentService dpdShipmentService)
        {
            _dpdShipmentRepository = dpdShipmentRepository;
            _dpdShippingOptionService = dpdShippingOptionService;
            _orderService = orderService;
            _shipmentService = shipmentService;
            _settingService = settingService;
            _dpdApiService = dpdApiService;
            _storeContext = storeContext;
            _logger = logger;
            _customerService = customerService;
            _addressService = addressService;
            _countryService = countryService;
            _notificationService = notificationService;
            _dpdShipmentService = dpdShipmentService;
        }

        #endregion

        #region Methdos

        /// <summary>
        /// Runs once per inserted shipment. Each guard below returns silently, except for missing
        /// configuration, which shows a warning. Nothing is sent to DPD unless every guard passes.
        /// </summary>
        public async Task HandleEventAsync(EntityInsertedEvent<Shipment> eventMessage)
        {
            // The property pattern also matches null, so an event without an entity ends here.
            if (eventMessage.Entity is not { } shipment)
                return;

            // Shipments of orders that use another carrier are ignored before any settings are
            // loaded.
            if (!await _dpdShippingOptionService.IsDPDShippingMethodByOrderIdAsync(shipment.OrderId))
                return;

            // Settings are loaded for the order's store, which can differ from the current
            // store used below for the sender fallbacks.
            var scope = (await _orderService.GetOrderByIdAsync(shipment.OrderId))?.StoreId ?? 0;
            var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(scope);

            if (!dpdSettings.ShippingEnabled)
                return;

            // All three values are needed to build and send the request, so an empty one stops
            // processing and asks the admin to ship by hand.
            if (string.IsNullOrEmpty(dpdSettings.ApiKey) || string.IsNullOrEmpty(dpdSettings.ClientNumber) || string.IsNullOrEmpty(dpdSettings.GeoApiURL))
            {
                _notificationService.WarningNotification("DPD: Missing configuration, data was not sent to DPD API. Manual shipment processing required.", true);
                return;
            }

            var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);

            // An order that no longer exists, or has no shipping method, yields no request.
            if (order is null || string.IsNullOrEmpty(order.ShippingMethod))
                return;

            // Takes the newest record still marked as newly created after checkout. After success
            // its status changes to OrderCreatedByDPD, so a later shipment of the same order does
            // not match it again.
            var pickupPoint = await _dpdShipmentRepository.Table
                .Where(p => p.OrderId == order.Id && (int)p.Status == (int)PickupPointStatus.NewlyCreatedAfterCheckout)
                .OrderByDescending(p => p.CreatedOnUtc)
                .FirstOrDefaultAsync();

            if (pickupPoint is null || pickupPoint.OrderId is null)
                return;

            var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            // Weight is taken from the DPD record rather than from the shipment items; it is
            // treated as kilograms when converted to grams below.
            decimal totalWeight = pickupPoint.Weight;

            var store = await _storeContext.GetCurrentStoreAsync();

            var firstName = "";
            var lastName = "";
            var phone = "";
            var email = "";
            var street = "";
            var zip = "";
            var city = "";
            var houseNumber = "";

            // Receiver country comes from the DPD record's two-letter code; if no country matches,
            // the request falls back to the default alpha-3 code below.
            var countryReceiver = await _countryService.GetCountryByTwoLetterIsoCodeAsync(pickupPoint.Country);

            // The ?? operators replace only null, not empty strings. Street prefers the pickup
            // point value, while zip and city prefer the shipping address.
            if (order.ShippingAddressId.HasValue)
            {
                var shippingAddress = await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value);

                firstName = shippingAddress.FirstName ?? customer.FirstName;
                lastName = shippingAddress.LastName ?? customer.LastName;
                phone = shippingAddress.PhoneNumber ?? customer.Phone;
                email = shippingAddress.Email ?? customer.Email;
                street = pickupPoint.Street ?? shippingAddress.Address1;
                zip = shippingAddress.ZipPostalCode ?? pickupPoint.Zip;
                city = shippingAddress.City ?? pickupPoint.City;
            }
            else
            {
                // Without a shipping address, contact data comes from the customer and all
                // location data from the DPD record.
                firstName = customer.FirstName;
                lastName = customer.LastName;
                phone = customer.Phone;
                email = customer.Email;
                street = pickupPoint.Street;
                zip = pickupPoint.Zip;
                city = pickupPoint.City;
            }

            // For pickup point deliveries no house number is sent, because the street belongs to
            // the pickup point. Otherwise the house number is the second item returned when the
            // street is split.
            if (!pickupPoint.IsPickupPoint)
            {
                houseNumber = AddressHelper.SplitStreetAndNumber(street).Item2;
            }

            // Sender data comes from a default sender address. Company, person, phone and street
            // fall back to store values when null, while postal code, city and email have no
            // fallback.
            var address = await _dpdShipmentService.GetNopDefaultSenderAddressAsync();
            var country = await _countryService.GetCountryByIdAsync(address.CountryId.Value);

            var createShipmentRequestData = new DPDCreateShipmentRequest
            {
                shipmentType = "Standard",
                customer = new Models.DTO.Customer
                {
                    dsw = dpdSettings.ClientNumber
                },
                sender = new Sender
                {
                    info = new Info
                    {
                        name1 = address.Company ?? store.CompanyName,
                        contact = new Contact
                        {
                            person = address.FirstName ?? store.Name,
                            phone = address.PhoneNumber ?? store.CompanyPhoneNumber,
                            email = address.Email
                        }
                    },
                    address = new Models.DTO.Address
                    {
                        street = address.Address1 ?? store.CompanyAddress,
                        postalCode = address.ZipPostalCode,
                        city = address.City,
                        houseNumber = null,
                        country = new Models.DTO.Country
                        {
                            isoAlpha3 = country.ThreeLetterIsoCode ?? "CZE"
                        }
                    }
                },
                receiver = new Receiver
                {
                    info = new Info
                    {
                        name1 = $"{firstName} {lastName}",
                        contact = new Contact
                        {
                            person = $"{firstName} {lastName}",
                            phone = phone,
                            email = email
                        }
                    },
                    address = new Models.DTO.Address
                    {
                        street = street,
                        postalCode = zip,
                        city = city,
                        houseNumber = houseNumber,
                        country = new Models.DTO.Country
                        {
                            isoAlpha3 = countryReceiver?.ThreeLetterIsoCode ?? "CZE"
                        }
                    }
                },
                references = new References
                {
                    ref1 = order.CustomOrderNumber
                },
                parcels = new Models.DTO.Parcel[]
                {
                    new Models.DTO.Parcel
                    {
                        // The cast truncates toward zero, so 2.345 gives 2345 grams and 1.2345
                        // gives 1234.
                        weightGrams = (int)(totalWeight * 1000),
                        references = new References { ref1 = order.CustomOrderNumber }
                    }
                },
                services = new Models.DTO.Services
                {
                    pickupPoint = pickupPoint.IsPickupPoint ? pickupPoint.PickupPointId : null,
                    notification = true,
                    cashOnDelivery = !pickupPoint.UseCashOnDelivery
                        ? null :
                        new Cashondelivery
                        {
                            amountCents = (int)(pickupPoint.CashOnDeliveryAmount * 100),
                            currency = pickupPoint.Currency ?? "CZK",
                            payment = "Cash"
                        }
                }
            };

            // The API call and every update after it share this try, so a failure in any of them
            // is logged rather than thrown back to the event publisher.
            try
            {
                var dpdCreateShipmentResponse = await _dpdApiService.CreateShipmentAsync(createShipmentRequestData);

                // Walks first response item, first parcel, main parcel number. A null at any step
                // gives null, so nothing is updated and no notification is shown.
                var dpdPacketCode = dpdCreateShipmentResponse?.FirstOrDefault()?.Parcels?.FirstOrDefault()?.ParcelNumbers?.Main;

                if (!string.IsNullOrWhiteSpace(dpdPacketCode))
                {
                    // The DPD parcel number becomes the shipment's tracking number.
                    shipment.TrackingNumber = dpdPacketCode;
                    await _shipmentService.UpdateShipmentAsync(shipment);

                    // The id of the first response item is stored as text next to the link to the
                    // nop shipment. The status change keeps this record out of later lookups.
                    pickupPoint.DPDPacketId = dpdCreateShipmentResponse.FirstOrDefault().Id.ToString();
                    pickupPoint.ShipmentId = shipment.Id;
                    pickupPoint.Status = PickupPointStatus.OrderCreatedByDPD;

                    // Writes the changes to the DPD record's id, shipment link and status to the
                    // repository.
                    await _dpdShipmentRepository.UpdateAsync(pickupPoint, true);

                    // The event records the new status with the sender city as location, so the
                    // first history entry for the DPD record is its creation.
                    var dpdShipmentEvent = new DPDShipmentEvent()
                    {
                        DPDShipmentId = pickupPoint.Id,
                        NopShipmentId = shipment.Id,
                        StatusCode = PickupPointStatus.OrderCreatedByDPD.ToString(),
                        EventDesc = _shipmentCreatedStatusDesc,
                        Location = address.City,
                        CreatedOnUtc = DateTime.UtcNow
                    };

                    await _dpdShipmentService.AddDPDShipmentEventAsync(dpdShipmentEvent);

                    // The order moves to Processing only after DPD has returned a parcel number.
                    order.OrderStatus = OrderStatus.Processing;
                    await _orderService.UpdateOrderAsync(order);
                }

                dpdCreateShipmentResponse = null;
            }
            catch (Exception ex)
            {
                // Both the log entry and the admin notification carry the exception, so the
                // shipment stays in nopCommerce without a tracking number and can be handled by
                // hand.
                await _logger.ErrorAsync("DPD GeoAPI - error creating shipment", ex);
                _notificationService.ErrorNotification($"Error creating shipment: {ex.Message}", true);
            }
        }
        #endregion
    }
}
