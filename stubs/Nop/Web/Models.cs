// Stand-in for the shop host's storefront models and model factories that the parts use or
// replace: addresses and the checkout steps, order details.
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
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
using Nop.Web.Framework.Models;
using Nop.Web.Models.Checkout;
using Nop.Web.Models.Common;

namespace Nop.Web.Models.Common
{
    public partial record AddressModel : BaseNopEntityModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public int? CountryId { get; set; }
        public string CountryName { get; set; }
        public int? StateProvinceId { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
        public IList<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem> AvailableCountries { get; set; } = new List<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem>();
        public IList<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem> AvailableStates { get; set; } = new List<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem>();
    }
}

namespace Nop.Web.Models.Order
{
    /// <summary>
    /// The order on the public order details page; widgets of that page receive it.
    /// </summary>
    public partial record OrderDetailsModel : BaseNopEntityModel
    {
        public string CustomOrderNumber { get; set; }
        public DateTime CreatedOn { get; set; }
        public string OrderStatus { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentMethodStatus { get; set; }
        public string ShippingMethod { get; set; }
        public string OrderTotal { get; set; }
    }
}

namespace Nop.Web.Models.Checkout
{
    public partial record CheckoutBillingAddressModel : BaseNopModel
    {
        public IList<AddressModel> ExistingAddresses { get; set; } = new List<AddressModel>();
        public IList<AddressModel> InvalidExistingAddresses { get; set; } = new List<AddressModel>();
        public AddressModel BillingNewAddress { get; set; } = new();
        public bool NewAddressPreselected { get; set; }
    }

    public partial record CheckoutShippingAddressModel : BaseNopModel
    {
        public IList<AddressModel> ExistingAddresses { get; set; } = new List<AddressModel>();
        public IList<AddressModel> InvalidExistingAddresses { get; set; } = new List<AddressModel>();
        public AddressModel ShippingNewAddress { get; set; } = new();
        public bool NewAddressPreselected { get; set; }
    }

    public partial record CheckoutShippingMethodModel : BaseNopModel
    {
        public IList<ShippingMethodModel> ShippingMethods { get; set; } = new List<ShippingMethodModel>();
        public IList<string> Warnings { get; set; } = new List<string>();

        public partial record ShippingMethodModel : BaseNopModel
        {
            public string ShippingRateComputationMethodSystemName { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Fee { get; set; }
            public decimal Rate { get; set; }
            public bool Selected { get; set; }
            public ShippingOption ShippingOption { get; set; }
        }
    }

    public partial record CheckoutPaymentMethodModel : BaseNopModel
    {
        public IList<PaymentMethodModel> PaymentMethods { get; set; } = new List<PaymentMethodModel>();

        public partial record PaymentMethodModel : BaseNopModel
        {
            public string PaymentMethodSystemName { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Fee { get; set; }
            public bool Selected { get; set; }
        }
    }

    public partial record CheckoutCompletedModel : BaseNopModel
    {
        public int OrderId { get; set; }
        public string CustomOrderNumber { get; set; }
    }
}

namespace Nop.Web.Factories
{
    public interface IAddressModelFactory
    {
        Task PrepareAddressModelAsync(AddressModel model, Address address, bool excludeProperties, AddressSettings addressSettings,
            Func<Task<IList<Country>>>? loadCountries = null, bool prePopulateWithCustomerFields = false, Customer? customer = null,
            string overrideAttributesXml = "");
    }

    public partial class AddressModelFactory : IAddressModelFactory
    {
        private readonly ICountryService _countryService;
        private readonly IStateProvinceService _stateProvinceService;

        public AddressModelFactory(ICountryService countryService, IStateProvinceService stateProvinceService)
        {
            _countryService = countryService;
            _stateProvinceService = stateProvinceService;
        }

        /// <summary>
        /// Fills the model from the address (unless excludeProperties) and the country and state lists.
        /// </summary>
        public virtual async Task PrepareAddressModelAsync(AddressModel model, Address address, bool excludeProperties, AddressSettings addressSettings,
            Func<Task<IList<Country>>>? loadCountries = null, bool prePopulateWithCustomerFields = false, Customer? customer = null,
            string overrideAttributesXml = "")
        {
            if (!excludeProperties && address != null)
            {
                model.Id = address.Id;
                model.FirstName = address.FirstName;
                model.LastName = address.LastName;
                model.Email = address.Email;
                model.Company = address.Company;
                model.CountryId = address.CountryId;
                model.CountryName = (await _countryService.GetCountryByIdAsync(address.CountryId ?? 0))?.Name!;
                model.StateProvinceId = address.StateProvinceId;
                model.City = address.City;
                model.Address1 = address.Address1;
                model.Address2 = address.Address2;
                model.ZipPostalCode = address.ZipPostalCode;
                model.PhoneNumber = address.PhoneNumber;
            }
            else if (prePopulateWithCustomerFields && customer != null)
            {
                model.FirstName = customer.FirstName;
                model.LastName = customer.LastName;
                model.Email = customer.Email;
                model.Company = customer.Company;
                model.PhoneNumber = customer.Phone;
            }
            // This stub ignores the address settings and the attribute XML, which the host uses to
            // show or hide address fields and to fill custom attributes.
            var countries = loadCountries != null ? await loadCountries() : await _countryService.GetAllCountriesAsync();
            model.AvailableCountries = countries.Select(c => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem(c.Name, c.Id.ToString(), c.Id == model.CountryId)).ToList();
            model.CountryId ??= countries.FirstOrDefault()?.Id;
            // States are listed for every country here, while the host loads them only for the
            // selected country.
            foreach (var country in countries)
            foreach (var state in await _stateProvinceService.GetStateProvincesByCountryIdAsync(country.Id))
                model.AvailableStates.Add(new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem(state.Name, state.Id.ToString(), state.Id == model.StateProvinceId));
        }
    }

    public interface ICheckoutModelFactory
    {
        Task PrepareBillingAddressModelAsync(CheckoutBillingAddressModel model, IList<ShoppingCartItem> cart, int? selectedCountryId = null,
            bool prePopulateNewAddressWithCustomerFields = false, string overrideAttributesXml = "");
        Task PrepareShippingAddressModelAsync(CheckoutShippingAddressModel model, IList<ShoppingCartItem> cart, int? selectedCountryId = null,
            bool prePopulateNewAddressWithCustomerFields = false, string overrideAttributesXml = "");
        Task<CheckoutShippingMethodModel> PrepareShippingMethodModelAsync(IList<ShoppingCartItem> cart, Address shippingAddress);
        Task<CheckoutPaymentMethodModel> PreparePaymentMethodModelAsync(IList<ShoppingCartItem> cart, int filterByCountryId);
        Task<CheckoutCompletedModel> PrepareCheckoutCompletedModelAsync(Order order);
    }

    /// <summary>
    /// Prepares the checkout steps' models: the customer's addresses, the shipping options of the
    /// active shipping plugins and the active payment methods.
    /// </summary>
    public partial class CheckoutModelFactory : ICheckoutModelFactory
    {
        protected readonly AddressSettings _addressSettings;
        protected readonly IAddressModelFactory _addressModelFactory;
        protected readonly IAddressService _addressService;
        protected readonly ICustomerService _customerService;
        protected readonly IGenericAttributeService _genericAttributeService;
        protected readonly IPaymentPluginManager _paymentPluginManager;
        protected readonly IShippingService _shippingService;
        protected readonly IStoreContext _storeContext;
        protected readonly IWorkContext _workContext;

        /// <summary>
        /// Most of these arguments are accepted and dropped, and only the nine stored below are
        /// kept; the host's factory also uses the settings, tax, currency, price formatting and
        /// reward point services.
        /// </summary>
        public CheckoutModelFactory(AddressSettings addressSettings,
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
            TaxSettings taxSettings)
        {
            _addressSettings = addressSettings;
            _addressModelFactory = addressModelFactory;
            _addressService = addressService;
            _customerService = customerService;
            _genericAttributeService = genericAttributeService;
            _paymentPluginManager = paymentPluginManager;
            _shippingService = shippingService;
            _storeContext = storeContext;
            _workContext = workContext;
        }

        /// <summary>
        /// Every address of the customer goes to the list here; the host checks each one against
        /// the countries allowed for the step and moves invalid ones to InvalidExistingAddresses,
        /// which this stub never fills.
        /// </summary>
        protected virtual async Task<IList<AddressModel>> PrepareExistingAddressesAsync()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var addresses = new List<AddressModel>();
            foreach (var address in await _customerService.GetAddressesByCustomerIdAsync(customer.Id))
            {
                var model = new AddressModel();
                await _addressModelFactory.PrepareAddressModelAsync(model, address, false, _addressSettings);
                addresses.Add(model);
            }
            return addresses;
        }

        public virtual async Task PrepareBillingAddressModelAsync(CheckoutBillingAddressModel model, IList<ShoppingCartItem> cart, int? selectedCountryId = null,
            bool prePopulateNewAddressWithCustomerFields = false, string overrideAttributesXml = "")
        {
            foreach (var address in await PrepareExistingAddressesAsync())
                model.ExistingAddresses.Add(address);
            await _addressModelFactory.PrepareAddressModelAsync(model.BillingNewAddress, null!, false, _addressSettings,
                prePopulateWithCustomerFields: prePopulateNewAddressWithCustomerFields, customer: await _workContext.GetCurrentCustomerAsync(),
                overrideAttributesXml: overrideAttributesXml);
        }

        public virtual async Task PrepareShippingAddressModelAsync(CheckoutShippingAddressModel model, IList<ShoppingCartItem> cart, int? selectedCountryId = null,
            bool prePopulateNewAddressWithCustomerFields = false, string overrideAttributesXml = "")
        {
            foreach (var address in await PrepareExistingAddressesAsync())
                model.ExistingAddresses.Add(address);
            await _addressModelFactory.PrepareAddressModelAsync(model.ShippingNewAddress, null!, false, _addressSettings,
                prePopulateWithCustomerFields: prePopulateNewAddressWithCustomerFields, customer: await _workContext.GetCurrentCustomerAsync(),
                overrideAttributesXml: overrideAttributesXml);
        }

        public virtual async Task<CheckoutShippingMethodModel> PrepareShippingMethodModelAsync(IList<ShoppingCartItem> cart, Address shippingAddress)
        {
            var model = new CheckoutShippingMethodModel();
            var customer = await _workContext.GetCurrentCustomerAsync();
            var store = await _storeContext.GetCurrentStoreAsync();
            var response = await _shippingService.GetShippingOptionsAsync(cart, shippingAddress, customer, storeId: store.Id);
            var selected = await _genericAttributeService.GetAttributeAsync<ShippingOption>(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, store.Id);
            // Fee is the raw rate in N2 format, with no currency conversion, tax or currency
            // symbol as the host's price formatter adds.
            foreach (var option in response.ShippingOptions)
                model.ShippingMethods.Add(new CheckoutShippingMethodModel.ShippingMethodModel
                {
                    Name = option.Name, Description = option.Description, Rate = option.Rate, Fee = option.Rate.ToString("N2"),
                    ShippingRateComputationMethodSystemName = option.ShippingRateComputationMethodSystemName, ShippingOption = option,
                    Selected = selected != null && selected.Name == option.Name &&
                               selected.ShippingRateComputationMethodSystemName == option.ShippingRateComputationMethodSystemName
                });
            // When no option matches the saved choice, none is selected here, whereas the host
            // selects the first one.
            foreach (var error in response.Errors)
                model.Warnings.Add(error);
            return model;
        }

        public virtual async Task<CheckoutPaymentMethodModel> PreparePaymentMethodModelAsync(IList<ShoppingCartItem> cart, int filterByCountryId)
        {
            var model = new CheckoutPaymentMethodModel();
            var customer = await _workContext.GetCurrentCustomerAsync();
            var store = await _storeContext.GetCurrentStoreAsync();
            var selected = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, store.Id);
            foreach (var method in await _paymentPluginManager.LoadActivePluginsAsync(customer, store.Id, filterByCountryId))
            {
                if (await method.HidePaymentMethodAsync(cart))
                    continue;
                // The fee is shown as a plain N2 number and is left empty at zero; the host
                // converts it to the customer's currency and applies tax, and it also offers
                // reward points, which this stub does not.
                var fee = await method.GetAdditionalHandlingFeeAsync(cart);
                model.PaymentMethods.Add(new CheckoutPaymentMethodModel.PaymentMethodModel
                {
                    PaymentMethodSystemName = method.PluginDescriptor.SystemName, Name = method.PluginDescriptor.FriendlyName,
                    Description = await method.GetPaymentMethodDescriptionAsync(), Fee = fee > 0 ? fee.ToString("N2") : string.Empty,
                    Selected = method.PluginDescriptor.SystemName == selected
                });
            }
            // When no method matches the saved choice, none is selected here, whereas the host
            // selects the first one.
            return model;
        }

        public virtual Task<CheckoutCompletedModel> PrepareCheckoutCompletedModelAsync(Order order) =>
            Task.FromResult(new CheckoutCompletedModel { OrderId = order.Id, CustomOrderNumber = order.CustomOrderNumber });
    }
}
