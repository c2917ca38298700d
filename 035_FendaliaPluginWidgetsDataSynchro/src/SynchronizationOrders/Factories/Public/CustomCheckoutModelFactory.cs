/*
 * Replaces the saved-address lists that the stock checkout factory builds for the shipping and
 * billing steps. The new lists hold only those addresses of the current customer whose
 * custom-attribute XML carries a given value: 2 for shipping and 1 for billing. Each override
 * first runs the base preparation, so every other model field still comes from the base. It then
 * clears both address lists and refills them, putting each kept address in the valid or the
 * invalid list according to the address service's check. The shared XML test returns false for any
 * address it cannot read, so such addresses appear on neither step.
 */
using System.Xml.Linq;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Factories;
using Nop.Web.Models.Checkout;
using Nop.Web.Models.Common;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Factories.Public;

public class CustomCheckoutModelFactory : CheckoutModelFactory
{
    private readonly ICustomerService _customerService;
    private readonly IRepository<CustomerExtender> _customerExtenderRepository;
    public CustomCheckoutModelFactory(
        AddressSettings addressSettings,
        CaptchaSettings captchaSettings,
        CommonSettings commonSettings,
        IAddressModelFactory addressModelFactory,
        IAddressService addressService,
        ICountryService countryService,
        ICurrencyService currencyService,
        ICustomerService customerService,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        IOrderProcessingService orderProcessingService,
        IOrderTotalCalculationService orderTotalCalculationService,
        IPaymentPluginManager paymentPluginManager,
        IPaymentService paymentService,
        IPickupPluginManager pickupPluginManager,
        IPriceFormatter priceFormatter,
        IRewardPointService rewardPointService,
        IShippingPluginManager shippingPluginManager,
        IShippingService shippingService,
        IShoppingCartService shoppingCartService,
        IStateProvinceService stateProvinceService,
        IStoreContext storeContext,
        IStoreMappingService storeMappingService,
        ITaxService taxService,
        IWorkContext workContext,
        OrderSettings orderSettings,
        PaymentSettings paymentSettings,
        RewardPointsSettings rewardPointsSettings,
        ShippingSettings shippingSettings,
        IRepository<CustomerExtender> customerExtenderRepository,
        TaxSettings taxSettings) : base(
        addressSettings,
        captchaSettings,
        commonSettings,
        addressModelFactory,
        addressService,
        countryService,
        currencyService,
        customerService,
        genericAttributeService,
        localizationService,
        orderProcessingService,
        orderTotalCalculationService,
        paymentPluginManager,
        paymentService,
        pickupPluginManager,
        priceFormatter,
        rewardPointService,
        shippingPluginManager,
        shippingService,
        shoppingCartService,
        stateProvinceService,
        storeContext,
        storeMappingService,
        taxService,
        workContext,
        orderSettings,
        paymentSettings,
        rewardPointsSettings,
        shippingSettings,
        taxSettings)
    {
        _customerService = customerService;
        _customerExtenderRepository = customerExtenderRepository;
    }


    public override async Task PrepareShippingAddressModelAsync(CheckoutShippingAddressModel model,
        IList<ShoppingCartItem> cart, int? selectedCountryId = null,
        bool prePopulateNewAddressWithCustomerFields = false, string overrideAttributesXml = "")
    {
        ArgumentNullException.ThrowIfNull(model);
        // The base fills the model first; its address lists are then replaced by the filtered ones.
        await base.PrepareShippingAddressModelAsync(model, cart, selectedCountryId,
        prePopulateNewAddressWithCustomerFields, overrideAttributesXml);

        // Addresses are reloaded from the customer service rather than taken from the model. Any
        // address the base put in either list is dropped unless it passes the attribute test with
        // value 2.
        var customer = await _workContext.GetCurrentCustomerAsync();

        // Filter the existing addresses based on your custom criteria
        var filteredAddresses = (await _customerService.GetAddressesByCustomerIdAsync(customer.Id))
            .Where(address => FilterAddressByCustomAttribute(address, 2))
            .ToList();

        // Both lists are emptied even when no address passes, so a customer with no matching
        // addresses sees no saved addresses at all.
        model.ExistingAddresses.Clear();
        model.InvalidExistingAddresses.Clear();

        // Loop through the filtered list to create the model
        foreach (var address in filteredAddresses)
        {
            var addressModel = new AddressModel();
            // Each address model is built with all properties included and the store's address
            // settings, the same way for valid and invalid entries.
            await _addressModelFactory.PrepareAddressModelAsync(addressModel,
                address: address,
                excludeProperties: false,
                addressSettings: _addressSettings);

            // Validity is checked on the entity, not the model. An address that matches the
            // attribute but fails this check is still shown, in the invalid list.
            if (await _addressService.IsAddressValidAsync(address))
            {
                model.ExistingAddresses.Add(addressModel);
            }
            else
            {
                model.InvalidExistingAddresses.Add(addressModel);
            }
        }

        // Keeps the form on the existing addresses instead of the new-address form.
        model.NewAddressPreselected = false;
    }

    public override async Task PrepareBillingAddressModelAsync(CheckoutBillingAddressModel model,
    IList<ShoppingCartItem> cart, int? selectedCountryId = null,
    bool prePopulateNewAddressWithCustomerFields = false, string overrideAttributesXml = "")
    {
        ArgumentNullException.ThrowIfNull(model);
        await base.PrepareBillingAddressModelAsync(model, cart, selectedCountryId, prePopulateNewAddressWithCustomerFields, overrideAttributesXml);

        // Same flow as the shipping override, but only addresses whose attribute value is 1 are
        // kept.
        var customer = await _workContext.GetCurrentCustomerAsync();

        // Filter the existing addresses based on your custom criteria
        var filteredAddresses = (await _customerService.GetAddressesByCustomerIdAsync(customer.Id))
            .Where(address => FilterAddressByCustomAttribute(address, 1))
            .ToList();

        model.ExistingAddresses.Clear();
        model.InvalidExistingAddresses.Clear();

        // Loop through the filtered list to create the model
        foreach (var address in filteredAddresses)
        {
            var addressModel = new AddressModel();
            await _addressModelFactory.PrepareAddressModelAsync(addressModel,
                address: address,
                excludeProperties: false,
                addressSettings: _addressSettings);

            if (await _addressService.IsAddressValidAsync(address))
            {
                model.ExistingAddresses.Add(addressModel);
            }
            else
            {
                model.InvalidExistingAddresses.Add(addressModel);
            }
        }

        // Set to false even when both lists end up empty.
        model.NewAddressPreselected = false;
    }

    /// <summary>
    /// Returns true when any AddressAttribute element anywhere in the XML has an
    /// AddressAttributeValue child whose Value element reads as the integer value. For example,
    /// &lt;Attributes&gt;&lt;AddressAttribute
    /// ID="5"&gt;&lt;AddressAttributeValue&gt;&lt;Value&gt;2&lt;/Value&gt;&lt;/AddressAttributeValue&gt;&lt;/AddressAttribute&gt;&lt;/Attributes&gt;
    /// passes for 2 (shipping) and fails for 1 (billing). A null or empty attribute string gives
    /// false without parsing.
    /// </summary>
    private bool FilterAddressByCustomAttribute(Address address, int value)
    {
        if (string.IsNullOrEmpty(address.CustomAttributes))
        {
            return false;
        }

        try
        {
            // XElement.Parse throws on malformed XML, and the catch below turns that into false.
            var doc = XElement.Parse(address.CustomAttributes);

            // Eksplicitely targetujemo <AddressAttribute> čvorove
            return doc.Descendants("AddressAttribute")
                      .Any(attr =>
                          (int?)attr.Element("AddressAttributeValue")?.Element("Value") == value
                      );
        }
        catch
        {
            // Also reached when a Value element holds non-numeric text, because the int? cast
            // throws a FormatException for it.
            return false;
        }
    }
}
