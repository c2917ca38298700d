/*
 * Reacts to a newly inserted nopCommerce shipment by submitting a matching shipment request to the
 * PPL API and recording the result. HandleEventAsync first drops the event in several cases:
 * orders that do not use the PPL method, disabled or unconfigured plugin settings, missing orders,
 * and orders with no PPL record in LinkedToNopOrder status. It then builds recipient, sender,
 * cash-on-delivery and product data from the order, its addresses and that PPL record. After the
 * create call it polls for a shipment number. On success it writes the tracking number onto the
 * nop shipment, moves the PPL record to OrderCreatedByPPL, sets the order status and adds a status
 * event. A batch id stored after a polling timeout lets a later event reuse the batch instead of
 * creating another.
 */
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.PPL.Models.DTOs;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Fendalia.Plugin.Shipping.PPL.Services.Helpers;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using System;
using System.Linq;
using System.Threading.Tasks;
using Shipment = Nop.Core.Domain.Shipping.Shipment;
using AddressHelper = Fendalia.Nop.Shipping.Helpers.AddressHelper;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Events
{
    /// <summary>
    /// Implements IConsumer for EntityInsertedEvent of Shipment, so nopCommerce's event publisher
    /// calls HandleEventAsync after a shipment is inserted; all state lives in the injected
    /// services and the database.
    /// </summary>
    public class PPLAddShipmentConsumer : IConsumer<EntityInsertedEvent<Shipment>>
    {
        private readonly IRepository<PPLShipment> _PPLShipmentRepository;
        private readonly IPPLShippingOptionService _PPLShippingOptionService;
        private readonly IPPLApiService _PPLApiService;
        private readonly IPPLShipmentStatusService _PPLShipmentStatusService;
        private readonly IPPLShipmentAdminService _PPLShipmentAdminService;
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
        private readonly IShippingCurrencyService _shippingCurrencyService;
        /// <summary>
        /// Description stored on the status event that is added only after a successful submission.
        /// </summary>
        private readonly string _shipmentCreatedStatusDesc = "The shipment was sent to PPL to proccess the request.";

        public PPLAddShipmentConsumer(
            IRepository<PPLShipment> PPLShipmentRepository,
            IPPLShippingOptionService PPLShippingOptionService,
            IPPLApiService PPLApiService,
            IPPLShipmentStatusService PPLShipmentStatusService,
            IPPLShipmentAdminService PPLShipmentAdminService,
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
            IShippingCurrencyService shippingCurrencyService
        )
        {
            _PPLShipmentRepository = PPLShipmentRepository;
            _PPLShippingOptionService = PPLShippingOptionService;
            _PPLApiService = PPLApiService;
            _PPLShipmentStatusService = PPLShipmentStatusService;
            _PPLShipmentAdminService = PPLShipmentAdminService;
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
            _shippingCurrencyService = shippingCurrencyService;
        }

        /// <summary>
        /// Handles the event that triggers when a shipment is created in nop-commerce
        /// </summary>
        /// <param name="eventMessage"></param>
        /// <returns></returns>
        public async Task HandleEventAsync(EntityInsertedEvent<Shipment> eventMessage)
        {
            var shipment = eventMessage.Entity;
            if (shipment == null)
            {
                await _logger.WarningAsync($"{PPLDefaults.ShippingMethodName}: EntityInsertedEvent sent empty Shipment. Request is not sent");
                return;
            }

            // Checked before the settings load, so shipments of other carriers return without any
            // notification or logging.
            if (!await _PPLShippingOptionService.IsPPLShippingMethodByOrderIdAsync(shipment.OrderId))
            {
                // not ppl shipping method
                return;
            }

            // Getting plugin settings 
            var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // Settings are read for the active store scope configuration; the enable flag, API
            // credentials, logging flag and order status choice below all come from this object.
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeId);

            // Checking whether shipping plugin is enabled in plugin settings
            if (!settings.ShippingEnabled)
            {
                // Warnings in this method are written only when AdvancedLoggingEnabled is set; the
                // null-shipment warning and the catch block log regardless.
                if (settings.AdvancedLoggingEnabled)
                    await _logger.WarningAsync($"{PPLDefaults.ShippingMethodName}: Could not send create shipment request with orderID: {shipment.OrderId}. {PPLDefaults.ShippingMethodName} shipping is disabled. Request is not sent");
                return;
            }

            // Checking whether the PPL client_id, secret and url have been set in plugin settings
            if (string.IsNullOrEmpty(settings.ApiUrl) || string.IsNullOrEmpty(settings.ClientID) || string.IsNullOrEmpty(settings.ClientSecret))
            {
                // Show a notification that required information is missing and the data was not sent to PPL API
                _notificationService.WarningNotification($"{PPLDefaults.ShippingMethodName}: Missing configuration, data was not sent to {PPLDefaults.ShippingMethodName} API. Manual shipment processing required.");

                // Log
                if (settings.AdvancedLoggingEnabled)
                    await _logger.WarningAsync($"{PPLDefaults.ShippingMethodName}: Missing configuration, data was not sent to {PPLDefaults.ShippingMethodName} API. Manual shipment processing required. Request is not sent");
                return;
            }

            var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
            if (order == null || string.IsNullOrEmpty(order.ShippingMethod))
            {
                // order or shipping method does not exist couldnt send suery to ppl
                if (settings.AdvancedLoggingEnabled)
                    await _logger.WarningAsync($"{PPLDefaults.ShippingMethodName}: Order with id {shipment.OrderId} was not found, or shipping method: {order?.ShippingMethod} is empty. Request is not sent.");
                return;
            }

            // Takes the newest PPL record for the order that is still LinkedToNopOrder. Records
            // already submitted have other statuses, so a second shipment for an already submitted
            // order finds nothing here and sends nothing.
            var pplShipment = await _PPLShipmentRepository.Table.Where(p => p.OrderId == order.Id && p.Status == PickupPointStatus.LinkedToNopOrder).OrderByDescending(p => p.CreatedOnUtc).FirstOrDefaultAsync();
            // Returns without a notification or log when no linked record exists.
            if (pplShipment == null || pplShipment.OrderId == null)
            {
                return;
            }

            var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            var currentStore = await _storeContext.GetCurrentStoreAsync();
            var recipientName = "";
            var recipientStreet = "";
            var recipientZipCode = "";
            var recipientCity = "";
            var orderCountry = await _countryService.GetCountryByTwoLetterIsoCodeAsync(pplShipment.Country);

            // Name, phone and email come from ShippingContactHelper, while street, zip and city
            // are assembled below from the order address and the PPL record.
            var shippingContact = await ShippingContactHelper.ResolveAsync(order, customer, _addressService);
            var recipientFirstName = shippingContact.FirstName;
            var recipientLastName = shippingContact.LastName;
            var recipientTelNumber = shippingContact.Phone;
            var recipientEmail = shippingContact.Email;
            if (order.ShippingAddressId != null || order.PickupAddressId != null)
            {
                // The shipping address wins over the pickup address. Street prefers the PPL
                // record, while zip and city prefer the nop address, and each falls back to the
                // other side when null; for example, a record with Street null yields to.Address1.
                var fallbackAddressId = order.ShippingAddressId ?? order.PickupAddressId;
                var to = fallbackAddressId.HasValue ? await _addressService.GetAddressByIdAsync(fallbackAddressId.Value) : null;
                recipientStreet = pplShipment.Street ?? to.Address1;
                recipientZipCode = to.ZipPostalCode ?? pplShipment.Zip;
                recipientCity = to.City ?? pplShipment.City;
                recipientName = RecipientNameHelper.ResolveRecipientName(
                    recipientFirstName,
                    recipientLastName,
                    to,
                    currentStore
                );
            }
            else
            {
                // With neither order address set, every location field comes from the PPL record,
                // and no address is passed to the name resolver.
                recipientStreet = pplShipment.Street;
                recipientZipCode = pplShipment.Zip;
                recipientCity = pplShipment.City;
                recipientName = RecipientNameHelper.ResolveRecipientName(
                    recipientFirstName,
                    recipientLastName,
                    null,
                    currentStore
                );
            }
            if (!pplShipment.IsPickupPoint)
                AddressHelper.SplitStreetAndNumber(recipientStreet);

            // Sender information
            var senderAddress = await _PPLShipmentAdminService.GetNopDefaultSenderAddressAsync();

            var store = await _storeContext.GetCurrentStoreAsync();

            // The sender country's ISO code is used both for the Sender block and for resolving
            // the product code.
            var country = await _countryService.GetCountryByIdAsync((int)senderAddress.CountryId);
            // The currency is resolved in order: the PPL record's trimmed currency, then the
            // order's customer currency code, then PPLDefaults.CzkCurrency. For example, a record
            // holding only spaces on an order in EUR yields EUR.
            var currency = pplShipment.Currency?.Trim();
            if (string.IsNullOrWhiteSpace(currency))
            {
                currency = order.CustomerCurrencyCode;
            }

            if (string.IsNullOrWhiteSpace(currency))
            {
                currency = PPLDefaults.CzkCurrency;
            }

            // If the resolved currency equals the order currency (case-insensitive) and the order
            // rate is positive, the stored COD amount is converted with the order's own rate.
            // Otherwise it is converted from CZK into the resolved currency. A currency that fell
            // back to the order's own code therefore always takes the first path when CurrencyRate
            // > 0.
            decimal codAmountCustomerCurrency;
            if (order != null
                && !string.IsNullOrWhiteSpace(order.CustomerCurrencyCode)
                && !string.IsNullOrWhiteSpace(currency)
                && currency.Equals(order.CustomerCurrencyCode, StringComparison.OrdinalIgnoreCase)
                && order.CurrencyRate > 0m)
            {
                codAmountCustomerCurrency = await _shippingCurrencyService.ConvertOrderAmountToOrderCurrency(
                    order,
                    pplShipment.CashOnDeliveryAmount);
            }
            else
            {
                codAmountCustomerCurrency = await _shippingCurrencyService.ConvertFromCzkAsync(
                    pplShipment.CashOnDeliveryAmount,
                    currency);

                if (settings.AdvancedLoggingEnabled)
                {
                    await _logger.WarningAsync(
                        $"{PPLDefaults.ShippingMethodName}: Currency mismatch or invalid order rate. " +
                        $"OrderCurrency='{order?.CustomerCurrencyCode}', ShipmentCurrency='{currency}', OrderRate='{order?.CurrencyRate}'. " +
                        $"Falling back to ConvertFromCzkAsync.");
                }
            }

            // The request asks for a complete PDF label on A4 pages and carries exactly one
            // shipment.
            var requestBody = new PPLCreateShipmentRequest
            {
                LabelSettings = new LabelSettings
                {
                    Format = EpsApiMyApi2WebConstantsConstLabelFormat.Pdf,
                    CompleteLabelSettings = new CompleteLabelSettings
                    {
                        IsCompleteLabelRequested = true,
                        PageSize = EpsApiMyApi2BusinessEnumsConstPageSize.A4,
                    }
                },
                Shipments = new[] {
                     new Models.DTOs.Shipment
                    {
                        // Both ReferenceId and the COD variable symbol carry the order id. The
                        // product code is chosen from the pickup-point flag, the COD flag, the
                        // sender country code and the recipient country code.
                        ReferenceId = shipment.OrderId.ToString(),
                        ProductType = PPLProductTypeHelper.ResolveProductCode(
                            pplShipment.IsPickupPoint,
                            pplShipment.UseCashOnDelivery,
                            country.TwoLetterIsoCode,
                            orderCountry.TwoLetterIsoCode),
                        CashOnDelivery = pplShipment.UseCashOnDelivery ? new CashOnDelivery
                        {
                            CodCurrency = currency,
                            CodPrice = codAmountCustomerCurrency,
                            CodVarSym = order.Id.ToString(),
                        } : null,
                        Sender = new Sender
                        {
                            Name = currentStore.Name ?? currentStore.CompanyName,
                            Street = senderAddress.Address1,
                            City = senderAddress.City,
                            ZipCode = senderAddress.ZipPostalCode,
                            Country = country.TwoLetterIsoCode,
                            Phone = senderAddress.PhoneNumber,
                            Email = senderAddress.Email
                        },
                        Recipient = new Models.DTOs.ShipmentRecipient
                        {
                            Name = recipientName,
                            Street = recipientStreet,
                            City = recipientCity,
                            ZipCode = recipientZipCode,
                            Country = orderCountry.TwoLetterIsoCode,
                            Phone = recipientTelNumber,
                            Email = recipientEmail
                        },
                        Note = pplShipment.Note,
                        SpecificDelivery = pplShipment.IsPickupPoint ? new SpecificDelivery
                        {
                            ParcelShopCode = pplShipment.PickupPointId,
                        } : null

                    }
                }
            };
            try
            {
                // A PPLBatchId left by an earlier timed-out attempt is reused, so
                // CreateShipmentAsync runs only when no batch id has been stored yet.
                string? batchID = string.IsNullOrWhiteSpace(pplShipment.PPLBatchId)
                    ? await _PPLApiService.CreateShipmentAsync(requestBody)
                    : pplShipment.PPLBatchId;

                // This branch saves nothing to the PPL record, so a later attempt calls
                // CreateShipmentAsync again.
                if (string.IsNullOrWhiteSpace(batchID))
                {
                    var warningMessage = "Error creating shipment, api returns empty batchID.";
                    _notificationService.ErrorNotification(warningMessage, true);
                    if (settings.AdvancedLoggingEnabled)
                    {
                        await _logger.WarningAsync($"{PPLDefaults.ShippingMethodName}: {warningMessage} OrderID: {pplShipment.OrderId}");
                    }
                    return;
                }

                // Polls for the shipment number with the arguments 5 and 1000. A null result means
                // no number arrived in time. The batch already exists at PPL at that point, so its
                // id is kept on the PPL record and reused by the next attempt.
                var batchResponse = await _PPLApiService.WaitForShipmentNumberAsync(batchID, 5, 1000);
                // Only this failure branch saves the batch id and nop shipment id. The status
                // stays LinkedToNopOrder, so the next insert event for the order finds the record
                // again and skips batch creation.
                if (batchResponse == null)
                {
                    pplShipment.PPLBatchId = batchID;
                    pplShipment.ShipmentId = shipment.Id;
                    await _PPLShipmentRepository.UpdateAsync(pplShipment);
                    var warningMessage = "Error creating shipment, API did not return shipment number in time.";
                    _notificationService.ErrorNotification(warningMessage, true);
                    if (settings.AdvancedLoggingEnabled)
                    {
                        await _logger.WarningAsync($"{PPLDefaults.ShippingMethodName}: {warningMessage} OrderID: {pplShipment.OrderId}");
                    }
                    return;
                }

                // Only the first item of the batch response is read, which matches the single
                // shipment sent in the request.
                var qrItem = batchResponse.items?.FirstOrDefault();
                // The batch id is not saved on this branch, so a later attempt creates a new
                // batch.
                if (qrItem == null || string.IsNullOrWhiteSpace(qrItem.shipmentNumber))
                {
                    var warningMessage = "Error creating shipment, API returned empty shipment response.";
                    _notificationService.ErrorNotification(warningMessage, true);
                    if (settings.AdvancedLoggingEnabled)
                    {
                        await _logger.WarningAsync($"{PPLDefaults.ShippingMethodName}: {warningMessage} OrderID: {pplShipment.OrderId}");
                    }
                    return;
                }

                var shipmentNumber = qrItem.shipmentNumber;
                // The carrier shipment number becomes the nop tracking number and is saved before
                // the PPL record is updated.
                shipment.TrackingNumber = shipmentNumber;
                await _shipmentService.UpdateShipmentAsync(shipment);

                pplShipment.CarrierShipmentId = shipmentNumber;
                pplShipment.PPLBatchId = batchID;
                pplShipment.ShipmentId = shipment.Id;
                // Moving the status off LinkedToNopOrder stops later insert events from
                // resubmitting this record. CarrierShipmentId, PPLBatchId and ShipmentId set here
                // are exactly what the delete consumer requires in order to cancel the shipment.
                pplShipment.Status = PickupPointStatus.OrderCreatedByPPL;
                pplShipment.CarrierShipmentCreatedOnUtc = DateTime.UtcNow;
                await _PPLShipmentRepository.UpdateAsync(pplShipment);

                // A successful submission sets the order to Complete when the setting is on, and
                // to Processing otherwise.
                if (settings.SetOrderCompletedOnCarrierSubmission)
                {
                    order.OrderStatus = OrderStatus.Complete;
                }
                else
                {
                    order.OrderStatus = OrderStatus.Processing;
                }
                await _orderService.UpdateOrderAsync(order);

                // The event links to the PPL record's own Id through CarrierShipmentId and to the
                // nop shipment through NopShipmentId, and uses the sender city as its location.
                PPLShipmentEvent PPLShipmentEvent = new()
                {
                    CarrierShipmentId = pplShipment.Id,
                    NopShipmentId = shipment.Id,
                    StatusCode = "2",
                    EventDesc = _shipmentCreatedStatusDesc,
                    Location = senderAddress.City,
                    CreatedOnUtc = DateTime.UtcNow
                };
                await _PPLShipmentStatusService.AddPPLShipmentEventAsync(PPLShipmentEvent);
            }
            catch (Exception ex)
            {
                // Any exception inside the try block, whether from the API calls or from the
                // database updates, is logged without the logging flag and shown as an error
                // notification; it is not rethrown to the event publisher.
                await _logger.ErrorAsync($"{PPLDefaults.ShippingMethodName} CPL API - error creating shipment", ex);
                _notificationService.ErrorNotification($"Error creating shipment: {ex.Message}", true);
            }
        }

    }
}
