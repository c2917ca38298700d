/*
 * Reacts to a newly inserted shipment by registering a matching parcel with the DPD API, but only
 * for orders whose shipping method belongs to DPD. The handler loads the order store's DPD
 * settings, checks that shipping is enabled and configured, and takes the newest local DPDShipment
 * record still in LinkedToNopOrder status. That record supplies the weight, pickup point,
 * cash-on-delivery data and address parts, which are merged with the order's address, the
 * recipient contact and the default sender address into one create-shipment request. When DPD
 * returns a main parcel number, it becomes the tracking number, the record moves to
 * OrderCreatedByDPD, a status event is stored and the order status is updated. Other outcomes are
 * logged and shown to the admin as notifications.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.DPD.Api.DTO;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Events;

/// <summary>
/// Each dependency is injected once and used only within HandleEventAsync or its country helper;
/// the class keeps no state between events besides the fixed status text.
/// </summary>
public class DPDAddShipmentConsumer : global::Nop.Services.Events.IConsumer<EntityInsertedEvent<Shipment>>
{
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
    private readonly IDPDShipmentAdminService _dpdShipmentAdminService;
    private readonly IDPDShipmentStatusService _dpdShipmentStatusService;
    private readonly IShippingCurrencyService _shippingCurrencyService;
    /// <summary>
    /// Stored as the description of the first status event written after DPD accepts the shipment.
    /// </summary>
    private readonly string _shipmentCreatedStatusDesc = "The shipment was sent to DPD to proccess the request.";

    public DPDAddShipmentConsumer(IRepository<DPDShipment> dpdShipmentRepository, IDPDShippingOptionService dpdShippingOptionService, IOrderService orderService, IShipmentService shipmentService, ISettingService settingService, IDPDApiService dpdApiService, IStoreContext storeContext, ILogger logger, ICustomerService customerService, IAddressService addressService, ICountryService countryService, INotificationService notificationService, IDPDShipmentAdminService dpdShipmentAdminService, IDPDShipmentStatusService dpdShipmentStatusService, IShippingCurrencyService shippingCurrencyService)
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
        _dpdShipmentAdminService = dpdShipmentAdminService;
        _dpdShipmentStatusService = dpdShipmentStatusService;
        _shippingCurrencyService = shippingCurrencyService;
    }
    
    // consumes the event of adding shipment
    public async Task HandleEventAsync(EntityInsertedEvent<Shipment> eventMessage)
    {
        // A missing entity is always logged, whatever the advanced logging setting.
        var shipment = eventMessage.Entity;
        if (shipment == null)
        {
            await _logger.WarningAsync($"DPD: EntityInsertedEvent sent empty Shipment. Request is not sent");
            return;
        }

        // dont do for other carrier methods
        if (!await _dpdShippingOptionService.IsDPDShippingMethodByOrderIdAsync(shipment.OrderId))
        {
            return;
        }
        
        // Settings are loaded for the order's store, so each store can enable or configure
        // the carrier on its own.
        var storeId = (await _orderService.GetOrderByIdAsync(shipment.OrderId))?.StoreId
            ?? await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // When the order cannot be found, the store id falls back to the active store scope
        // configuration, so that scope's settings are read; the later order check then ends the
        // handler anyway.
        var settings = await _settingService.LoadSettingAsync<DPDSettings>(storeId);

        if (!settings.ShippingEnabled)
        {
            if (settings.AdvancedLoggingEnabled)
            {
                await _logger.WarningAsync($"{DPDDefaults.DPD}: Could not send create shipment request with orderID: {shipment.OrderId}. DPD shipping is disabled. Request is not sent");
            }

            return;
        }

        // All three values are required; if any is empty the admin is warned and nothing is sent,
        // so the shipment must be handled by hand.
        if (string.IsNullOrEmpty(settings.ApiKey) || string.IsNullOrEmpty(settings.ClientNumber) || string.IsNullOrEmpty(settings.GeoApiURL))
        {
            _notificationService.WarningNotification($"{DPDDefaults.DPD}: Missing configuration, data was not sent to DPD API. Manual shipment processing required. Request is not sent", true);
            if (settings.AdvancedLoggingEnabled)
            {
                await _logger.WarningAsync($"{DPDDefaults.DPD}: Missing configuration, data was not sent to DPD API. Manual shipment processing required. Request is not sent");
            }
            return;
        }
        
        // The order is fetched again here because the earlier lookup kept only its store id.
        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
        if (order == null)
        {
            if (settings.AdvancedLoggingEnabled)
            {
                await _logger.WarningAsync($"{DPDDefaults.DPD}: Order with id {shipment.OrderId} was not found. Request is not sent.");
            }

            return;
        }

        if (string.IsNullOrEmpty(order.ShippingMethod))
        {
            if (settings.AdvancedLoggingEnabled)
            {
                await _logger.WarningAsync($"{DPDDefaults.DPD}: Order {shipment.OrderId} has empty ShippingMethod. Request is not sent.");
            }

            return;
        }

        // Only the most recent record still waiting in LinkedToNopOrder is used. Because success
        // later sets the status to OrderCreatedByDPD, a second shipment for the same order finds
        // no record and sends nothing.
        var dpdShipment = await _dpdShipmentRepository.Table
            .Where(p => p.OrderId == order.Id && p.Status == Core.Enums.PickupPointStatus.LinkedToNopOrder)
            .OrderByDescending(p => p.CreatedOnUtc)
            .FirstOrDefaultAsync();

        // Also true when no record exists, since the null-conditional yields null.
        if (dpdShipment?.OrderId == null)
        {
            await _logger.WarningAsync($"DPD GeoAPI - no DPDShipment record found for OrderId={order.Id} in status LinkedToNopOrder. Request is not sent");
            return;
        }

        var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);

        var currentStore = await _storeContext.GetCurrentStoreAsync();
        var weight = dpdShipment.Weight;
        // The currency comes from the record (trimmed), then from the order's customer currency,
        // then defaults to CZK; for example a record currency of " EUR " becomes "EUR".
        var shipmentCurrency = dpdShipment.Currency?.Trim();

        if (string.IsNullOrWhiteSpace(shipmentCurrency))
        {
            shipmentCurrency = order.CustomerCurrencyCode;
        }

        if (string.IsNullOrWhiteSpace(shipmentCurrency))
        {
            shipmentCurrency = "CZK";
        }

        decimal cashOnDeliveryAmount;
        
        // When the shipment currency matches the order currency (case-insensitive, e.g. "eur" and
        // "EUR") and the order has a positive rate, the amount is converted with the order's own
        // rate; otherwise it is converted from CZK into the shipment currency and the mismatch is
        // logged.
        if (order != null &&
            !string.IsNullOrWhiteSpace(order.CustomerCurrencyCode) &&
            !string.IsNullOrWhiteSpace(shipmentCurrency) &&
            shipmentCurrency.Equals(order.CustomerCurrencyCode, StringComparison.OrdinalIgnoreCase) &&
            order.CurrencyRate > 0)
        {
            cashOnDeliveryAmount = await _shippingCurrencyService.ConvertOrderAmountToOrderCurrency(order, dpdShipment.CashOnDeliveryAmount);
        }
        else
        {
            cashOnDeliveryAmount = await _shippingCurrencyService.ConvertFromCzkAsync(dpdShipment.CashOnDeliveryAmount, shipmentCurrency);
            
            if (settings.AdvancedLoggingEnabled)
            {
                await _logger.WarningAsync(
                    $"{DPDDefaults.DPD}: Currency mismatch or invalid order rate. " +
                    $"OrderCurrency='{order?.CustomerCurrencyCode}', ShipmentCurrency='{shipmentCurrency}', OrderRate='{order?.CurrencyRate}'. " +
                    $"Falling back to ConvertFromCzkAsync.");
            }
        }

        // Converted to cents with truncation toward zero, e.g. 123.456 becomes 12345.
        var amount = (int)(cashOnDeliveryAmount * 100);

        string? receiverCountryCode = null;
        // The house number stays empty for pickup points, and the country stays null unless an
        // order address id exists, which makes the request fall back to CZE.
        var houseNumber = "";

        var shippingContact =
            await ShippingContactHelper.ResolveAsync(order, customer, _addressService);

        var recipientFirstName = shippingContact.FirstName;
        var recipientLastName = shippingContact.LastName;
        var recipientPhone = shippingContact.Phone;
        var recipientEmail = shippingContact.Email;

        string street;
        string zipPostalCode;
        string city;
        
        // The shipping address is preferred over the pickup address. The street prefers the DPD
        // record's value, while zip and city prefer the address, each falling back to the other
        // source and finally to an empty string.
        if (order.ShippingAddressId != null || order.PickupAddressId != null)
        {
            var id = order.ShippingAddressId ?? order.PickupAddressId;
            var address = id != null ? await _addressService.GetAddressByIdAsync(id.Value) : null;

            street = dpdShipment.Street ?? address?.Address1 ?? "";
            zipPostalCode = address?.ZipPostalCode ?? dpdShipment.Zip ?? "";
            city = address?.City ?? dpdShipment.City ?? "";
            
            receiverCountryCode = await ResolveRecipientCountryIso3Async(order, address);
        }
        else
        {
            street = dpdShipment.Street ?? "";
            zipPostalCode = dpdShipment.Zip ?? "";
            city = dpdShipment.City ?? "";
        }

        // The number is split off only for home delivery; the street itself is still sent whole.
        if (!dpdShipment.IsPickupPoint)
        {
            (_, houseNumber) = AddressHelper.SplitStreetAndNumber(street);
        }
        
        var companySenderAddress = await _dpdShipmentAdminService.GetNopDefaultSenderAddressAsync();
        // The sender country's three-letter code goes into the request, defaulting to CZE when it
        // is null.
        var country = await _countryService.GetCountryByIdAsync(companySenderAddress.CountryId.Value);
        
        // Sender fields fall back to store data when the default address lacks them. The receiver
        // name is first and last name joined by a space. The order number is used as the reference
        // for both shipment and parcel. Pickup point id and cash-on-delivery are included only
        // when the record enables them.
        var dpdCreateShipmentRequest = new DPDCreateShipmentRequest
        {
            shipmentType = "Standard",
            customer = new Customer()
            {
                dsw = settings.ClientNumber
            },
            sender = new Sender()
            {
                info = new Info()
                {
                    name1 = companySenderAddress.Company ?? currentStore.CompanyName,
                    contact = new Contact()
                    {
                        person = companySenderAddress.FirstName ?? currentStore.Name,
                        phone = companySenderAddress.PhoneNumber ?? currentStore.CompanyPhoneNumber,
                        email = companySenderAddress.Email
                    }
                },
                address = new Address()
                {
                    street = companySenderAddress.Address1  ?? currentStore.CompanyAddress,
                    postalCode = companySenderAddress.ZipPostalCode,
                    city = companySenderAddress.City,
                    houseNumber = null,
                    country = new Country()
                    {
                        isoAlpha3 = country.ThreeLetterIsoCode ?? "CZE"
                    }
                }
            },
            receiver = new Receiver()
            {
                info = new Info
                {
                    name1 = recipientFirstName + " " + recipientLastName,
                    contact = new Contact()
                    {
                        person = recipientFirstName + " " + recipientLastName,
                        phone = recipientPhone,
                        email = recipientEmail,
                    }
                },
                address = new Address()
                {
                    street = street,
                    postalCode = zipPostalCode,
                    city = city,
                    houseNumber = houseNumber,
                    country = new Country()
                    {
                        isoAlpha3 = receiverCountryCode ?? "CZE"
                    }
                }
            },
            references = new References()
            {
                // order number is being used
                ref1 = order.CustomOrderNumber
            },
            parcels = new Parcel[]
            {
                new Parcel
                {
                    // The record weight is multiplied by 1000 and truncated, e.g. 1.25 gives 1250
                    // grams.
                    weightGrams = (int)(weight * 1000),
                    references = new References()
                    {
                        ref1 = order.CustomOrderNumber
                    }
                }
            },
            services = new Api.DTO.Services
            {
                pickupPoint = dpdShipment.IsPickupPoint ? dpdShipment.PickupPointId : null,
                cashOnDelivery = dpdShipment.UseCashOnDelivery ? new Cashondelivery()
                {
                    amountCents = amount,
                    currency = shipmentCurrency,
                    payment = "Cash"
                } : null,
                notification = true
            }
        };
        
        try
        {
            // The same store id used to load settings is passed to the API call.
            var responseUnformatted = await _dpdApiService.CreateShipmentAsync(dpdCreateShipmentRequest, storeId);
            // Only the first returned shipment and the main number of its first parcel are
            // considered.
            var response = responseUnformatted?.FirstOrDefault();

            var mainParcelNumber = response?.Parcels?.FirstOrDefault()?.ParcelNumbers?.Main;
            // Success is judged only by a non-blank parcel number; without it, no local data is
            // changed.
            if (!string.IsNullOrWhiteSpace(mainParcelNumber))
            {
                shipment.TrackingNumber = mainParcelNumber;
                await _shipmentService.UpdateShipmentAsync(shipment);
                // The DPD-side id and the nop shipment id are stored on the record, and the new
                // status takes it out of the lookup above.
                dpdShipment.CarrierShipmentId = response.Id.ToString();
                dpdShipment.ShipmentId = shipment.Id;
                dpdShipment.Status = Core.Enums.PickupPointStatus.OrderCreatedByDPD;
                dpdShipment.CarrierShipmentCreatedOnUtc = DateTime.UtcNow;
                await _dpdShipmentRepository.UpdateAsync(dpdShipment);
                
                // The event's CarrierShipmentId holds the local DPD record Id, not the DPD-side id
                // saved just before.
                var dpdCreateShipmentStatus = new DPDShipmentEvent()
                {
                    CarrierShipmentId = dpdShipment.Id,
                    NopShipmentId = shipment.Id,
                    StatusCode = Core.Enums.PickupPointStatus.OrderCreatedByDPD.ToString(),
                    EventDesc = _shipmentCreatedStatusDesc,
                    Location = companySenderAddress.City,
                    CreatedOnUtc = DateTime.UtcNow
                };
                await _dpdShipmentStatusService.AddDPDShipmentEventAsync(dpdCreateShipmentStatus);

                // The order becomes Complete or Processing depending on the setting; either way it
                // is saved below.
                if (settings.SetOrderCompletedOnCarrierSubmission)
                {
                    order.OrderStatus = OrderStatus.Complete; 
                }
                else
                {
                    order.OrderStatus = OrderStatus.Processing;
                }

                await _orderService.UpdateOrderAsync(order);
            }
            else
            {
                // The full raw response is logged for diagnosis. The record keeps status
                // LinkedToNopOrder, so a later inserted shipment for this order would build and
                // send a new request.
                await _logger.WarningAsync(
                    $"DPD GeoAPI - shipment created but tracking number is empty. " +
                    $"OrderId={order.Id}, ShipmentId={shipment.Id}, DPDShipmentRecordId={dpdShipment.Id}, " +
                    $"RawResponse={JsonConvert.SerializeObject(responseUnformatted)}");

                _notificationService.WarningNotification(
                    "DPD: Shipment was created in DPD, but tracking number is missing. Please check DPD GeoAPI / web portal.",
                    true);
            }
        }
        catch (Exception ex)
        {
            // Any failure in the API call or in the updates after it is logged and shown to the
            // admin rather than rethrown; updates already saved before the failure stay in place.
            await _logger.ErrorAsync("DPD GeoAPI - error creating shipment", ex);
            _notificationService.ErrorNotification("Error creating shipment: " + ex.Message, true);
        }
    }
    
    /// <summary>
    /// Returns the recipient's three-letter country code. The target country of the DPD shipping
    /// option named like the order's shipping method comes first, then the country of the given
    /// address; null when neither yields a code.
    /// </summary>
    private async Task<string?> ResolveRecipientCountryIso3Async(
        Order order, global::Nop.Core.Domain.Common.Address? address)
    {
        string? iso3 = null;

        // 1. SHIPPING BOX COUNTRY = highest priority
        var dpdShippingOption =
            await _dpdShippingOptionService.GetByPublicNameAsync(order.ShippingMethod);

        var targetCountryIso2 = dpdShippingOption?.TargetCountryIso2;

        // The option's two-letter code is mapped to three letters through the country table; an
        // unknown code leaves iso3 null.
        if (!string.IsNullOrWhiteSpace(targetCountryIso2))
        {
            var countryFromService =
                await _countryService.GetCountryByTwoLetterIsoCodeAsync(targetCountryIso2);

            iso3 = countryFromService?.ThreeLetterIsoCode;
        }

        // 2. fallback: delivery address
        if (string.IsNullOrWhiteSpace(iso3) && address?.CountryId is int addrCountryId)
        {
            var addrCountry = await _countryService.GetCountryByIdAsync(addrCountryId);
            iso3 = addrCountry?.ThreeLetterIsoCode;
        }

        // A null result makes the caller send CZE as the receiver country.
        return iso3;
    }
}
