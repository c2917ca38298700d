/*
 * Extends the stock checkout model factory to hide the cash-on-delivery payment method when the
 * chosen shipping option is a DPD rate that forbids it. After the base class builds the payment
 * list, the override reads the shipping option stored for the customer and store. It matches that
 * option to a DPD rate by name and reads the configured cash-on-delivery system name from the
 * store's DPD settings. When every check passes, it removes that method, clears a stored choice of
 * it and keeps one remaining method selected. Any failed check returns the base model unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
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

namespace Fendalia.Plugin.Shipping.DPD.Factories.Public
{
    public class DpdCheckoutModelFactory : CheckoutModelFactory
    {
        private readonly IGenericAttributeService _ga;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly ISettingService _settingService;
        private readonly IDPDShippingOptionService _dpdOptions;
        /// <summary>
        /// Compared case-insensitively against the selected option's rate computation method name
        /// to decide whether the option belongs to this plugin.
        /// </summary>
        private string _dpdShippingRateSystemName = DPDDefaults.PluginSystemName;

        public DpdCheckoutModelFactory(AddressSettings addressSettings,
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
            TaxSettings taxSettings,
            IGenericAttributeService ga,
            IWorkContext wc,
            IStoreContext sc,
            ISettingService settingService,
            IDPDShippingOptionService dpdOptions) : base(addressSettings, captchaSettings, commonSettings, addressModelFactory, addressService, countryService, currencyService, customerService, genericAttributeService, localizationService, orderProcessingService, orderTotalCalculationService, paymentPluginManager, paymentService, pickupPluginManager, priceFormatter, rewardPointService, shippingPluginManager, shippingService, shoppingCartService, stateProvinceService, storeContext, storeMappingService, taxService, workContext, orderSettings, paymentSettings, rewardPointsSettings, shippingSettings, taxSettings)
        {
            // These fields hold the generic attribute, work context and store context instances
            // passed after the base class arguments; the override below uses them.
            _ga = ga;
            _workContext = wc;
            _storeContext = sc;
            _settingService = settingService;
            _dpdOptions = dpdOptions;
        }

        public override async Task<CheckoutPaymentMethodModel> PreparePaymentMethodModelAsync(IList<ShoppingCartItem> cart, int filterByCountryId)
        {
            var model = await base.PreparePaymentMethodModelAsync(cart, filterByCountryId);

            var customer = await _workContext.GetCurrentCustomerAsync();
            var store = await _storeContext.GetCurrentStoreAsync();
            // Stored per store as a generic attribute, so a customer who has not chosen shipping
            // in this store gets null and no filtering happens.
            var selected = await _ga.GetAttributeAsync<ShippingOption>(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, store.Id);
            if (selected == null)
                return model;

            if (!string.Equals(selected.ShippingRateComputationMethodSystemName, _dpdShippingRateSystemName, System.StringComparison.InvariantCultureIgnoreCase))
                return model;

            // The lookup uses the option's Name, so a selection whose name matches no DPD rate
            // leaves the list untouched.
            var candidateRate = await _dpdOptions.GetByPublicNameAsync(selected.Name);
            if (candidateRate == null || !candidateRate.ForbidCashOnDeliveryPaymentMethod)
                return model;

            var settings = await _settingService.LoadSettingAsync<DPDSettings>(store.Id);
            // Prefer explicit configured COD system name; no hardcoded fallbacks
            string codSystemName = settings?.CashOnDeliveryPaymentMethod;
            if (string.IsNullOrWhiteSpace(codSystemName))
                return model;

            // The count before filtering shows whether the cash-on-delivery method was present at
            // all. For example, three methods reduced to two means it was removed.
            var before = model.PaymentMethods.Count;
            model.PaymentMethods = model.PaymentMethods
                .Where(pm => !pm.PaymentMethodSystemName.Equals(codSystemName, System.StringComparison.InvariantCultureIgnoreCase))
                .ToList();

            if (model.PaymentMethods.Count != before)
            {
                // Clearing a stored cash-on-delivery choice keeps later checkout steps from
                // reusing a method that is no longer offered.
                var selectedPaymentMethod = await _ga.GetAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, store.Id);
                if (string.Equals(selectedPaymentMethod, codSystemName, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    await _ga.SaveAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, null, store.Id);
                }
                // Example: methods A, COD and B with COD selected become A and B with none
                // selected, so A is marked selected. An empty list leaves nothing selected.
                if (!model.PaymentMethods.Any(pm => pm.Selected))
                {
                    var first = model.PaymentMethods.FirstOrDefault();
                    if (first != null)
                        first.Selected = true;
                }
            }

            return model;
        }
    }
}
