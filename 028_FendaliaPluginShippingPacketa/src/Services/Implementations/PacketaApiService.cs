/*
 * Sends Nop shipments whose order uses Packeta shipping to the Packeta SOAP API, stores the
 * returned packet id, and creates or cancels courier pickups through the same API.
 * CreateShipmentAsync runs a fixed chain: it checks the shipping method, loads store-scoped
 * settings, validates settings and order, and loads the newest linked PacketaShipment record. It
 * then builds the packet attributes with the cash-on-delivery amount converted to the packet
 * currency, logs the payload and calls createPacket. Only when an id comes back does it write that
 * id to the Nop shipment, the PacketaShipment record, the order status and a status event. Failed
 * checks return early, and errors after validation are logged and shown as admin notifications
 * instead of being rethrown. The pickup methods report problems through a status on their result
 * object, and every API call builds its own HTTPS binding and client from the stored ApiUrl.
 */
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.Packeta.Api.Models;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.Packeta.Services.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using System.ServiceModel;
using PacketaSoapService;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Implementations
{
    /// <summary>
    /// Obálka SOAP klienta Packeta – pro Shipment objednávky s dopravou Packeta odešle data o objednávce,
    /// doručovací adrese a dobírce. Packeta v odpovědi vrací přiřazený tracking number (packetId),
    /// který se uloží do shipmentu a záznamu PacketaShipment. Dále vytváří a ruší svozy.
    /// </summary>
    public class PacketaApiService : IPacketaApiService
    {
        #region Fields

        /// <summary>
        /// Holds the PacketaShipment rows: one is read to find the record linked to the order, and
        /// the same row later receives the carrier packet id and its new status.
        /// </summary>
        private readonly IRepository<PacketaShipment> _packetaShipmentRepository;
        private readonly IOrderService _orderService;
        private readonly ICustomerService _customerService;
        private readonly IShipmentService _shipmentService;
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Decides by order id whether an order ships with Packeta; CreateShipmentAsync stops
        /// silently for every other order.
        /// </summary>
        private readonly IPacketaShippingOptionService _packetaShippingOptionService;
        /// <summary>
        /// CreateShipmentAsync reads settings for the active store scope, while the pickup methods
        /// use the current store's Id, so the two paths can read settings from different scopes.
        /// </summary>
        private readonly IStoreContext _storeContext;
        /// <summary>
        /// Stores PacketaShipmentEvent rows; one event is added after each successful packet
        /// creation.
        /// </summary>
        private readonly IPacketaShipmentStatusService _packetaShipmentStatusService;
        private readonly ISettingService _settingService;
        private readonly IAddressService _addressService;
        /// <summary>
        /// Converts the cash-on-delivery amount into the currency sent with the packet.
        /// </summary>
        private readonly IShippingCurrencyService _shippingCurrencyService;

        /// <summary>
        /// Fixed event description written with the event that records a successful submission.
        /// </summary>
        private readonly string _shipmentCreatedStatusDesc = "The shipment was sent to Packeta to proccess the request.";

        #endregion

        #region Ctor

        /// <summary>
        /// Dependencies arrive through constructor injection and are stored unchanged; the service
        /// keeps no per-call state in fields.
        /// </summary>
        public PacketaApiService(
            IRepository<PacketaShipment> packetaShipmentRepository,
            IOrderService orderService,
            ICustomerService customerService,
            IShipmentService shipmentService,
            ISettingService settingService,
            ILogger logger,
            INotificationService notificationService,
            IPacketaShippingOptionService packetaShippingOptionService,
            IStoreContext storeContext,
            IPacketaShipmentStatusService packetaShipmentStatusService,
            IShippingCurrencyService shippingCurrencyService,
            IAddressService addressService)
        {
            _packetaShipmentRepository = packetaShipmentRepository;
            _orderService = orderService;
            _customerService = customerService;
            _shipmentService = shipmentService;
            _logger = logger;
            _notificationService = notificationService;
            _packetaShippingOptionService = packetaShippingOptionService;
            _storeContext = storeContext;
            _packetaShipmentStatusService = packetaShipmentStatusService;
            _settingService = settingService;
            _addressService = addressService;
            _shippingCurrencyService = shippingCurrencyService;
        }

        #endregion

        #region Create shipment

        /// <summary>
        /// Vytvoří zásilku u Packeta podle dat v Shipment entitě.
        /// </summary>
        public async Task CreateShipmentAsync(Shipment shipment)
        {
            // A null shipment returns silently, before settings or the logger wrapper exist, so
            // nothing is logged.
            if (shipment == null)
            {
                return;
            }

            // Shipments of non-Packeta orders leave here before any settings load or logging, so
            // the method can be called for every shipment.
            if (!await _packetaShippingOptionService.IsPacketaShippingMethodByOrderIdAsync(shipment.OrderId))
            {
                return;
            }

            // Settings come from the active store scope; the logger wrapper gets the
            // AdvancedLoggingEnabled flag and a "Packeta" label with them.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PacketaSettings>(storeScope);
            var log = new AdvancedLogger(_logger, settings.AdvancedLoggingEnabled, "Packeta");

            await log.InfoAsync($"Starting shipment creation. ShipmentId={shipment.Id}, OrderId={shipment.OrderId}, StoreScope={storeScope}");

            // Settings are checked before the order is loaded; a failure here leaves the shipment,
            // the order and the PacketaShipment record untouched.
            if (!await ValidateSettingsAsync(settings, shipment, log))
            {
                return;
            }

            // The order may be null; ValidateOrderAsync handles that and logs the case.
            var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
            if (!await ValidateOrderAsync(order, shipment, log))
            {
                return;
            }

            // Everything after validation runs inside this try, so an exception from loading,
            // conversion or saving ends in a log entry and an admin notification, never a rethrow.
            try
            {
                // The customer is used only to resolve the recipient contact while the attributes
                // are built.
                var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);

                // A null result means no linked record exists; the warning has already been logged
                // inside LoadPacketaShipmentAsync.
                var packetaShipment = await LoadPacketaShipmentAsync(order, log, shipment);
                if (packetaShipment == null)
                {
                    return;
                }

                // The pickup point id must parse as a non-negative integer for a pickup point. Home
                // delivery sends a fixed address id, so its stored id may be anything.
                if (!uint.TryParse(packetaShipment.PickupPointId, out var addressId) && packetaShipment.IsPickupPoint)
                {
                    await log.WarningAsync($"Cannot parse PickupPointId='{packetaShipment.PickupPointId}' to uint for OrderId={order.Id}, ShipmentId={shipment.Id}. Request is not sent.");
                    return;
                }

                // addressId holds the parsed pickup point id, for example "1234" becomes 1234; for
                // home delivery a failed parse leaves it 0, and BuildPacketAttributesAsync
                // replaces it with the fixed id.
                var attributes = await BuildPacketAttributesAsync(packetaShipment, order, customer, settings, addressId);

                // The payload is logged before the call, so it is on record even when the API
                // rejects it.
                await LogPayloadAsync(settings, packetaShipment, attributes, order, shipment, log);

                // A null result means an API fault; CallPacketaApiAsync has already logged it and
                // notified the admin.
                var packetId = await CallPacketaApiAsync(settings, attributes, order, shipment, log);
                // Nothing is saved on this path, so the record keeps its LinkedToNopOrder status
                // and a later call for the same order will find and send it again.
                if (string.IsNullOrEmpty(packetId))
                {
                    await log.WarningAsync($"API createPacketAsync returned empty PacketId. OrderId={order.Id}, ShipmentId={shipment.Id}.");
                    return;
                }

                // Reached only with a non-empty packet id; every database update for a successful
                // creation happens in this call.
                await UpdateShipmentAndStatusAsync(packetId, packetaShipment, shipment, order, settings, log);

                await log.InfoAsync($"Shipment creation finished successfully. ShipmentId={shipment.Id}, OrderId={order.Id}, PacketId='{packetId}'.");
            }
            catch (Exception ex)
            {
                // The exception message is shown to the admin, prefixed with the Czech text.
                await log.ErrorAsync("General error while creating Packeta shipment (PacketaApiService).", ex);
                _notificationService.ErrorNotification("Chyba při vytváření zásilky: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Validace nastavení modulu.
        /// </summary>
        private async Task<bool> ValidateSettingsAsync(PacketaSettings settings, Shipment shipment, AdvancedLogger log)
        {
            // Disabled shipping only writes a log entry; unlike missing configuration, it raises
            // no admin notification.
            if (!settings.ShippingEnabled)
            {
                await log.WarningAsync($"Could not send create shipment request for OrderId={shipment.OrderId}. Packeta shipping is disabled. Request is not sent.");
                return false;
            }

            // The three values must be non-empty, but whitespace-only values pass this check and
            // only fail later at the API call.
            if (string.IsNullOrEmpty(settings.ApiKey) || string.IsNullOrEmpty(settings.ApiPassword) || string.IsNullOrEmpty(settings.ApiUrl))
            {
                _notificationService.WarningNotification("Packeta: Missing configuration, data was not sent to Packeta API. Manual shipment processing required.", true);
                await log.WarningAsync($"Missing configuration (ApiKey/ApiPassword/ApiUrl). Data was not sent. OrderId={shipment.OrderId}, ShipmentId={shipment.Id}. Request is not sent.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validace objednávky.
        /// </summary>
        private async Task<bool> ValidateOrderAsync(Order order, Shipment shipment, AdvancedLogger log)
        {
            // An empty ShippingMethod also stops processing; the Packeta check itself was already
            // made by order id, so the text is not compared here.
            if (order == null || string.IsNullOrEmpty(order.ShippingMethod))
            {
                await log.WarningAsync($"Order not found or empty ShippingMethod. OrderId={shipment.OrderId}, ShipmentId={shipment.Id}. Request is not sent.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Načtení záznamu PacketaShipment pro objednávku.
        /// </summary>
        private async Task<PacketaShipment> LoadPacketaShipmentAsync(Order order, AdvancedLogger log, Shipment shipment)
        {
            // Only records in LinkedToNopOrder qualify, and the newest by CreatedOnUtc wins: if
            // two linked rows exist for the order, the later-created one is sent.
            var packetaShipment = await _packetaShipmentRepository.Table
                .Where(p => p.OrderId == order.Id
                    && p.Status == PacketaPickupStatus.LinkedToNopOrder)
                .OrderByDescending(p => p.CreatedOnUtc)
                .FirstOrDefaultAsync();

            // A record without OrderId is treated as missing.
            if (packetaShipment == null || !packetaShipment.OrderId.HasValue)
            {
                await log.WarningAsync($"No PacketaShipment record in status LinkedToNopOrder for OrderId={order.Id}. Request is not sent.");
                return null;
            }

            return packetaShipment;
        }

        /// <summary>
        /// Postaví datovou strukturu PacketAttributes pro volání metody createPacket.
        /// Přepočítá částku dobírky do měny zásilky.
        /// </summary>
        private async Task<PacketaSoapService.PacketAttributes> BuildPacketAttributesAsync(
            PacketaShipment packetaShipment,
            Order order,
            Customer customer,
            PacketaSettings settings,
            uint addressId)
        {
            // Length, width and height are converted to millimetres by the helper before they are
            // turned into integers for the SOAP Size.
            var size = ShippingDimensionHelper.ToMillimeters(new PackageDimensions
            {
                Length = packetaShipment.Length,
                Width = packetaShipment.Width,
                Height = packetaShipment.Height
            });

            // Convert.ToUInt32 rounds fractional values to the nearest integer with ties to even
            // (120.5 becomes 120, 121.5 becomes 122); a negative value throws OverflowException,
            // which the outer catch turns into a notification.
            var packetSize = new PacketaSoapService.Size
            {
                length = Convert.ToUInt32(size.Length),
                width = Convert.ToUInt32(size.Width),
                height = Convert.ToUInt32(size.Height)
            };

            // The current store is used only as the fallback e-shop name when ShopIdentifier is
            // null.
            var currentStore = await _storeContext.GetCurrentStoreAsync();

            // Only name, phone and email are taken from the resolved contact; city, zip and street
            // come from the PacketaShipment record.
            ShippingContactModel shippingContact = await ShippingContactHelper.ResolveAsync(
                order,
                customer,
                _addressService);

            string recipientFirstName = shippingContact.FirstName;
            string recipientLastName = shippingContact.LastName;
            string recipientTelNumber = shippingContact.Phone;
            string recipientEmail = shippingContact.Email;

            // The currency falls back in order: the trimmed record currency, then the order's
            // customer currency, then "CZK"; for example a record value " EUR " becomes "EUR".
            var currency = packetaShipment.Currency?.Trim();
            if (string.IsNullOrWhiteSpace(currency))
            {
                currency = order.CustomerCurrencyCode;
            }

            if (string.IsNullOrWhiteSpace(currency))
            {
                currency = "CZK";
            }

            decimal codAmountCustomerCurrency;

            // The order-rate path is taken only when the packet currency equals the order currency
            // ignoring case and the order rate is positive; for example "eur" against "EUR" with
            // rate 0.04 uses ConvertOrderAmountToOrderCurrency, while any other currency or a zero
            // rate goes to ConvertFromCzkAsync.
            if (order != null
                && !string.IsNullOrWhiteSpace(order.CustomerCurrencyCode)
                && !string.IsNullOrWhiteSpace(currency)
                && currency.Equals(order.CustomerCurrencyCode, StringComparison.OrdinalIgnoreCase)
                && order.CurrencyRate > 0m)
            {
                codAmountCustomerCurrency = await _shippingCurrencyService.ConvertOrderAmountToOrderCurrency(
                    order,
                    packetaShipment.CashOnDeliveryAmount);
            }
            else
            {
                codAmountCustomerCurrency = await _shippingCurrencyService.ConvertFromCzkAsync(
                    packetaShipment.CashOnDeliveryAmount,
                    currency);
                // This warning goes straight to _logger and is written only when advanced logging
                // is on.
                if (settings.AdvancedLoggingEnabled)
                {
                    await _logger.WarningAsync(
                        $"Packeta: Currency mismatch or invalid order rate. " +
                        $"OrderCurrency='{order?.CustomerCurrencyCode}', ShipmentCurrency='{currency}', OrderRate='{order?.CurrencyRate}'. " +
                        $"Falling back to ConvertFromCzkAsync.");
                }
            }

            // value always carries the converted amount, even when cash on delivery is off; cod is
            // null then. number is the order id as text, and eshop keeps an empty ShopIdentifier,
            // falling back to the company name only for null.
            var attributes = new PacketaSoapService.PacketAttributes
            {
                number = packetaShipment.OrderId.ToString(),
                cod = packetaShipment.UseCashOnDelivery ? codAmountCustomerCurrency : null,
                name = recipientFirstName,
                surname = recipientLastName,
                eshop = settings.ShopIdentifier ?? currentStore.CompanyName,
                email = recipientEmail,
                phone = recipientTelNumber,
                city = packetaShipment.City,
                zip = packetaShipment.Zip,
                currency = currency,
                value = codAmountCustomerCurrency,
                weight = packetaShipment.Weight,
                note = packetaShipment.Note,
                size = packetSize
            };

            // A pickup point sends its parsed id and the whole street string; home delivery splits
            // the street into street and house number and sends a fixed address id.
            if (packetaShipment.IsPickupPoint)
            {
                attributes.addressId = addressId;
                attributes.street = packetaShipment.Street;
            }
            else
            {
                // The helper's street and number are passed on exactly as returned, with no
                // further checks here.
                var (street, number) = Helpers.AddressHelper.SplitStreetAndNumber(packetaShipment.Street);
                attributes.street = street;
                attributes.houseNumber = number;
                attributes.addressId = 106;
            }

            return attributes;
        }

        /// <summary>
        /// Zalogování JSON payloadu do logu (pokud je povoleno pokročilé logování).
        /// </summary>
        private async Task LogPayloadAsync(
            PacketaSettings settings,
            PacketaShipment packetaShipment,
            PacketaSoapService.PacketAttributes attributes,
            Order order,
            Shipment shipment,
            AdvancedLogger log)
        {
            // The whole attribute object is serialized, recipient email and phone included, and
            // the log line truncates it to 4000 characters.
            string packetAttributesJson = JsonConvert.SerializeObject(attributes);

            await log.InfoAsync(
                $"API - createPacketAsync. Url='{settings.ApiUrl}', " +
                $"OrderId={order.Id}, ShipmentId={shipment.Id}, IsPickupPoint={packetaShipment.IsPickupPoint}, " +
                $"PickupPointId='{packetaShipment.PickupPointId}', Payload={StringHelper.Truncate(packetAttributesJson, 4000)}");
        }

        /// <summary>
        /// Volání Packeta SOAP metody createPacketAsync.
        /// </summary>
        /// <returns>ID zásilky v Packeta nebo null v případě chyby.</returns>
        private async Task<string> CallPacketaApiAsync(
            PacketaSettings settings,
            PacketaSoapService.PacketAttributes attributes,
            Order order,
            Shipment shipment,
            AdvancedLogger log)
        {
            // Each call builds a new binding and client; MaxReceivedMessageSize is raised to
            // int.MaxValue so that large responses do not hit the WCF default limit of 65536
            // bytes.
            var binding = new BasicHttpsBinding
            {
                MaxReceivedMessageSize = int.MaxValue
            };
            var endpoint = new EndpointAddress(settings.ApiUrl);
            var client = new PacketaSoapService.PacketeryClient(binding, endpoint);
            string packetId = null;

            try
            {
                // ApiPassword is the credential argument of the SOAP call; ApiKey is not sent
                // here.
                var response = await client.createPacketAsync(settings.ApiPassword, attributes);
                // The id is read first; the result object is then serialized for the log.
                packetId = response.createPacketResult.id;

                string responseJson = JsonConvert.SerializeObject(response?.createPacketResult);

                await log.InfoAsync(
                    $"API - createPacketAsync response. OrderId={order.Id}, ShipmentId={shipment.Id}, " +
                    $"PacketId='{packetId}', RawResponse={StringHelper.Truncate(responseJson, 4000)}");

                return packetId;
            }
            catch (FaultException<PacketAttributesFault> fex)
            {
                string detailJson;
                try
                {
                    // If the detail cannot be serialized, its ToString text is used, or "(no
                    // detail)" when it is null.
                    detailJson = JsonConvert.SerializeObject(fex.Detail);
                }
                catch
                {
                    detailJson = fex.Detail?.ToString() ?? "(no detail)";
                }

                string userMsg = "Validation error in createPacketAsync.";

                await log.ErrorAsync(
                    $"{userMsg} Message='{fex.Message}', Detail={detailJson}, OrderId={order.Id}, ShipmentId={shipment.Id}.",
                    fex);

                _notificationService.ErrorNotification("Packeta - Chyba při validaci dat na Packeta API, doprava byla odebrána. Detail: " + detailJson, true);
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure, including transport and endpoint errors, is reported with
                // just the exception message and also returns null.
                _notificationService.ErrorNotification("Packeta - Chyba při volání Packeta API, doprava byla odebrána. Chyba: " + ex.Message, true);

                await log.ErrorAsync("Error while calling Packeta createPacketAsync", ex);
                return null;
            }
        }

        /// <summary>
        /// Aktualizace Nop shipmentu a PacketaShipment po úspěšném vytvoření zásilky.
        /// </summary>
        private async Task UpdateShipmentAndStatusAsync(
            string packetId,
            PacketaShipment packetaShipment,
            Shipment shipment,
            Order order,
            PacketaSettings packetaSettings,
            AdvancedLogger log)
        {
            // The tracking number goes on the shipment this method was called for.
            var existingShipment = shipment;

            // The weight is overwritten with the PacketaShipment weight, and the record gets this
            // shipment's Id, which is saved together with the record below.
            if (existingShipment != null)
            {
                existingShipment.TotalWeight = packetaShipment.Weight;
                existingShipment.TrackingNumber = packetId;
                packetaShipment.ShipmentId = existingShipment.Id;

                await _shipmentService.UpdateShipmentAsync(existingShipment);

                await log.InfoAsync(
                    $"Shipment updated with tracking number. ShipmentId={existingShipment.Id}, " +
                    $"OrderId={order.Id}, PacketId='{packetId}', Weight={packetaShipment.Weight}");
            }

            // Moving the record to ReceivedData removes it from the LoadPacketaShipmentAsync
            // query, so a repeated call for the same order finds no record and sends nothing.
            packetaShipment.CarrierShipmentId = packetId;
            packetaShipment.CarrierShipmentCreatedOnUtc = DateTime.UtcNow;
            packetaShipment.Status = PacketaPickupStatus.ReceivedData;

            await _packetaShipmentRepository.UpdateAsync(packetaShipment);

            // The order status is replaced with Complete or Processing according to the setting,
            // whatever status it had before.
            if (packetaSettings.SetOrderCompletedOnCarrierSubmission)
            {
                order.OrderStatus = OrderStatus.Complete;
            }
            else
            {
                order.OrderStatus = OrderStatus.Processing;
            }

            await _orderService.UpdateOrderAsync(order);

            // The event's CarrierShipmentId holds the PacketaShipment row Id, not the Packeta
            // packet id, and StatusCode stores the enum name as text.
            var packetaShipmentEvent = new PacketaShipmentEvent
            {
                CarrierShipmentId = packetaShipment.Id,
                NopShipmentId = shipment.Id,
                StatusCode = PacketaPickupStatus.DataSentToPacketa.ToString(),
                EventDesc = _shipmentCreatedStatusDesc,
                Location = "",
                CreatedOnUtc = DateTime.UtcNow
            };

            await _packetaShipmentStatusService.AddPacketaShipmentEventAsync(packetaShipmentEvent);
        }

        #endregion

        #region Pickup

        /// <summary>
        /// Vytvoří svoz (pickup) přes Packeta API (createCourierPickup).
        /// </summary>
        /// <param name="req">Request z Admin UI.</param>
        public async Task<PacketaCourierPickupResult> CreateCourierPickupAsync(PacketaCreateCourierPickupRequest req)
        {
            // Every failure in this method comes back as a result with Error status and the
            // exception message; nothing is rethrown.
            try
            {
                var store = await _storeContext.GetCurrentStoreAsync();
                // Settings are read for the current store's Id, not for the admin's active scope.
                var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

                // Settings are checked before the request, so missing settings are reported even
                // when the request is null.
                if (string.IsNullOrEmpty(settings.ApiUrl) ||
                    string.IsNullOrEmpty(settings.ApiKey) ||
                    string.IsNullOrEmpty(settings.ApiPassword))
                {
                    return new PacketaCourierPickupResult
                    {
                        Status = PacketaCourierPickupStatus.MissingSettings,
                        ErrorMessage = "Missing ApiUrl/ApiKey/ApiPassword"
                    };
                }

                if (req == null)
                {
                    return new PacketaCourierPickupResult
                    {
                        Status = PacketaCourierPickupStatus.InvalidRequest,
                        ErrorMessage = "Request is null"
                    };
                }

                if (string.IsNullOrWhiteSpace(req.Eshop))
                {
                    return new PacketaCourierPickupResult
                    {
                        Status = PacketaCourierPickupStatus.InvalidRequest,
                        ErrorMessage = "Eshop is required"
                    };
                }

                // Only zero is rejected here; any other AddressId goes to the API unchecked.
                if (req.AddressId == 0)
                {
                    return new PacketaCourierPickupResult
                    {
                        Status = PacketaCourierPickupStatus.InvalidRequest,
                        ErrorMessage = "AddressId must be > 0"
                    };
                }

                // Packet ids are trimmed, blanks dropped and duplicates removed ignoring case; for
                // example [" 123 ", "123", "", null] becomes ["123"].
                var packetIdsNop = (req.PacketIds ?? Array.Empty<string>())
                    .Where(pId => !string.IsNullOrWhiteSpace(pId))
                    .Select(pId => pId.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();

                if (packetIdsNop.Length == 0)
                {
                    return new PacketaCourierPickupResult
                    {
                        Status = PacketaCourierPickupStatus.InvalidRequest,
                        ErrorMessage = "PacketIds is empty"
                    };
                }

                // Company and person names may stay null, while the other address fields default
                // to empty strings when the address or the field is missing.
                var pickupAddress = new PickupAddress
                {
                    companyName = req.PickupAddress?.CompanyName,
                    personName = req.PickupAddress?.PersonName,
                    personSurname = req.PickupAddress?.PersonSurname,
                    email = req.PickupAddress?.Email ?? "",
                    phone = req.PickupAddress?.Phone ?? "",
                    street = req.PickupAddress?.Street ?? "",
                    houseNumber = req.PickupAddress?.HouseNumber ?? "",
                    city = req.PickupAddress?.City ?? "",
                    zip = req.PickupAddress?.Zip ?? ""
                };

                // The pickup window times are passed through unchanged.
                var pickupWindow = new PickupDate
                {
                    from = req.PickupWindow.From,
                    to = req.PickupWindow.To
                };

                var binding = new BasicHttpsBinding
                {
                    MaxReceivedMessageSize = int.MaxValue
                };
                var endpoint = new EndpointAddress(settings.ApiUrl);
                var client = new PacketaSoapService.PacketeryClient(binding, endpoint);

                // A null note is sent as an empty string.
                var response = await client.createCourierPickupAsync(
                    settings.ApiPassword,
                    req.Eshop,
                    req.AddressId,
                    pickupAddress,
                    pickupWindow,
                    packetIdsNop,
                    req.Note ?? string.Empty
                );

                var result = response?.createCourierPickupResult;

                // A missing result or a blank pickupId counts as an error, even though the call
                // itself succeeded.
                if (result == null || string.IsNullOrWhiteSpace(result.pickupId))
                {
                    return new PacketaCourierPickupResult
                    {
                        Status = PacketaCourierPickupStatus.Error,
                        ErrorMessage = "Packeta returned empty pickupId"
                    };
                }

                // ExternalId is copied as returned and may be null.
                return new PacketaCourierPickupResult
                {
                    Status = PacketaCourierPickupStatus.Ok,
                    PickupId = result.pickupId,
                    ExternalId = result.externalId
                };
            }
            catch (Exception ex)
            {
                // Logged through _logger directly, not through the AdvancedLogger wrapper.
                await _logger.ErrorAsync("Packeta - Error creating courier pickup", ex);

                return new PacketaCourierPickupResult
                {
                    Status = PacketaCourierPickupStatus.Error,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Zruší svoz (pickup) přes Packeta API (cancelCourierPickup).
        /// </summary>
        public async Task<PacketaCourierPickupCancelResult> CancelCourierPickupAsync(string pickupId)
        {
            try
            {
                var store = await _storeContext.GetCurrentStoreAsync();
                // Settings come from the current store, the same way CreateCourierPickupAsync
                // reads them.
                var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

                if (string.IsNullOrEmpty(settings.ApiUrl) ||
                    string.IsNullOrEmpty(settings.ApiKey) ||
                    string.IsNullOrEmpty(settings.ApiPassword))
                {
                    return new PacketaCourierPickupCancelResult
                    {
                        Status = PacketaCourierPickupStatus.MissingSettings,
                        ErrorMessage = "Missing ApiUrl/ApiKey/ApiPassword"
                    };
                }

                // Only a blank id is rejected; the API checks any other value itself.
                if (string.IsNullOrWhiteSpace(pickupId))
                {
                    return new PacketaCourierPickupCancelResult
                    {
                        Status = PacketaCourierPickupStatus.InvalidRequest,
                        ErrorMessage = "pickupId is required"
                    };
                }

                var binding = new BasicHttpsBinding
                {
                    MaxReceivedMessageSize = int.MaxValue
                };
                var endpoint = new EndpointAddress(settings.ApiUrl);
                var client = new PacketaSoapService.PacketeryClient(binding, endpoint);

                // The response is ignored, so Ok means only that the call threw no exception.
                await client.cancelCourierPickupAsync(settings.ApiPassword, pickupId);

                return new PacketaCourierPickupCancelResult
                {
                    Status = PacketaCourierPickupStatus.Ok
                };
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("Packeta - Error canceling courier pickup", ex);

                return new PacketaCourierPickupCancelResult
                {
                    Status = PacketaCourierPickupStatus.Error,
                    ErrorMessage = ex.Message
                };
            }
        }

        #endregion
    }
}
