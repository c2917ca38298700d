/*
 * Adds three payment placeholders to the message tokens that nopCommerce offers: a QR code image
 * link, the bank account number and the bank code. The allowed-token list advertises them under
 * the order token group. The order-token step fills them only when the order was paid with this
 * plugin's payment method. Account, bank code and QR size come from the injected plugin settings,
 * and amount, currency and order number come from the order.
 */
using System.Globalization;
using System.Text.Encodings.Web;
using Nop.Core;
using Nop.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Tax;
using Nop.Core.Domain.Vendors;
using Nop.Core.Events;
using Nop.Services.Attributes;
using Nop.Services.Blogs;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.News;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Seo;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Fendalia.Plugin.Payments.QRPayment.Infrastructure.Settings;
using Microsoft.AspNetCore.Mvc.Routing;

namespace Fendalia.Plugin.Payments.QRPayment.Infrastructure.Events;

/// <summary>
/// Extends standard order tokens with a QR code, bank account number, and bank code
/// </summary>
public class CustomOrderTokenProvider : MessageTokenProvider
{

    #region Fields

    /// <summary>
    /// Holds the injected plugin settings. Bank account, bank code and QR size are read from it on
    /// each order-token call, so those values come from this instance rather than from the order.
    /// </summary>
    private readonly QRPaymentSettings _qrPaymentSettings;

    #endregion

    #region Method Overrides

    /// <summary>
    /// Adds default and settings-defined allowed tokens.
    /// </summary>
    /// <param name="tokenGroups">Selected token groups.</param>
    /// <returns>List of allowed tokens.</returns>
    public override async Task<IEnumerable<string>> GetListOfAllowedTokensAsync(IEnumerable<string>? tokenGroups = null)
    {
        // Starts from the base list so that every standard token stays available, then appends the
        // plugin's own tokens.
        var result = (await base.GetListOfAllowedTokensAsync(tokenGroups)).ToList();

        // A null group filter means all groups are wanted, so the custom tokens are added both
        // when no filter is given and when the order group is requested.
        if (tokenGroups == null || tokenGroups.Contains("Order tokens"))
        {
            result.AddRange(
            [
                "%Fendalia.QRCodeImageUrl%",
                "%Fendalia.BankAccountNumber%",
                "%Fendalia.BankCode%",
            ]);
        }

        // Removes duplicate entries in case the base list already contains any of the added
        // placeholders.
        return result.Distinct();
    }

    /// <summary>
    /// Adds order tokens.
    /// </summary>
    /// <param name="tokens">List of already added tokens.</param>
    /// <param name="order">Order.</param>
    /// <param name="languageId">Language identifier.</param>
    /// <param name="vendorId">Vendor identifier.</param>
    /// <remarks>
    /// If vendorId point to Vendor, we assume that email messages are sent to vendors.
    /// If vendorId = 0, we assume that email messages are sent to store owners.
    /// </remarks>
    public override async Task AddOrderTokensAsync(IList<Token> tokens, Order order, int languageId, int vendorId = 0)
    {
        // The base call adds all standard order tokens first, and the custom tokens are appended
        // after them in the same list.
        await base.AddOrderTokensAsync(tokens, order, languageId, vendorId);

        // Only orders whose payment method system name matches this plugin get the extra tokens.
        if (order.PaymentMethodSystemName == QRPaymentDefaults.SystemName)
        {
            // QRPlatba.cz format - https://api.paylibo.com/paylibo/generator/czech/image?
            //    accountNumber=123456789
            //    &bankCode=0800
            //    &amount=100.5
            //    &currency=CZK
            //    &vs=1234567890
            //    &message=Platba%20za%20objednavku
            //    &size=200

            var accountNumber = _qrPaymentSettings.BankAccountNumber;
            // The account number and bank code are inserted into the query string as they are
            // stored, with no escaping applied.
            var bankCode = _qrPaymentSettings.BankCode;
            // Uses the customer's currency so that it matches the amount, which is converted with
            // the order's currency rate below.
            var currency = order.CustomerCurrencyCode;
            var qrSize = _qrPaymentSettings.QRSize;
            // Converts the primary-currency total into the customer currency and formats it with
            // two decimals. The invariant culture forces a dot separator, where a culture such as
            // cs-CZ would write a comma. Example: total 1000 with rate 0.5 gives "500.00".
            var amount = (order.OrderTotal * order.CurrencyRate).ToString("0.00", CultureInfo.InvariantCulture);
            var vs = order.CustomOrderNumber;
            // Percent-encodes the message so that spaces and non-ASCII letters are sent as UTF-8
            // escapes and the query string stays valid.
            var message = Uri.EscapeDataString($"Objednávka č. {order.CustomOrderNumber}");
            // Builds the image link for the external QR generator. Its query parameters are
            // account, bank code, amount, currency, the variable symbol (the custom order number)
            // and the message, followed by the size read from the settings.
            var qrCodeImageUrl = $"https://api.paylibo.com/paylibo/generator/czech/image?" +
                $"accountNumber={accountNumber}" +
                $"&bankCode={bankCode}" +
                $"&amount={amount}" +
                $"&currency={currency}" +
                $"&vs={vs}" +
                $"&message={message}" +
                $"&size={qrSize}";
            // The third argument marks the value to be inserted without HTML encoding, so the
            // link's ampersands stay literal in the template.
            tokens.Add(new Token("Fendalia.QRCodeImageUrl", qrCodeImageUrl, true));
            tokens.Add(new Token("Fendalia.BankAccountNumber", accountNumber, true));
            tokens.Add(new Token("Fendalia.BankCode", bankCode, true));
        }
    }

    #endregion

    #region Ctor

    /// <summary>
    /// Forwards every standard dependency to the base provider unchanged. Only the plugin settings
    /// are kept by this class.
    /// </summary>
    public CustomOrderTokenProvider(
        QRPaymentSettings qrPaymentSettings,        
        CatalogSettings catalogSettings,
        CurrencySettings currencySettings,
        IActionContextAccessor actionContextAccessor,
        IAddressService addressService,
        IAttributeFormatter<AddressAttribute, AddressAttributeValue> addressAttributeFormatter,
        IAttributeFormatter<CustomerAttribute, CustomerAttributeValue> customerAttributeFormatter,
        IAttributeFormatter<VendorAttribute, VendorAttributeValue> vendorAttributeFormatter,
        IBlogService blogService,
        ICountryService countryService,
        ICurrencyService currencyService,
        ICustomerService customerService,
        IDateTimeHelper dateTimeHelper,
        IEventPublisher eventPublisher,
        IGenericAttributeService genericAttributeService,
        IGiftCardService giftCardService,
        IHtmlFormatter htmlFormatter,
        ILanguageService languageService,
        ILocalizationService localizationService,
        ILogger logger,
        INewsService newsService,
        IOrderService orderService,
        IPaymentPluginManager paymentPluginManager,
        IPaymentService paymentService,
        IPriceFormatter priceFormatter,
        IProductService productService,
        IRewardPointService rewardPointService,
        IShipmentService shipmentService,
        IStateProvinceService stateProvinceService,
        IStoreContext storeContext,
        IStoreService storeService,
        IUrlHelperFactory urlHelperFactory,
        IUrlRecordService urlRecordService,
        IWorkContext workContext,
        MessageTemplatesSettings messageTemplatesSettings,
        PaymentSettings paymentSettings,
        StoreInformationSettings storeInformationSettings,
        TaxSettings taxSettings)
        : base(catalogSettings,
        currencySettings,
        actionContextAccessor,
        addressService,
        addressAttributeFormatter,
        customerAttributeFormatter,
        vendorAttributeFormatter,
        blogService,
        countryService,
        currencyService,
        customerService,
        dateTimeHelper,
        eventPublisher,
        genericAttributeService,
        giftCardService,
        htmlFormatter,
        languageService,
        localizationService,
        logger,
        newsService,
        orderService,
        paymentPluginManager,
        paymentService,
        priceFormatter,
        productService,
        rewardPointService,
        shipmentService,
        stateProvinceService,
        storeContext,
        storeService,
        urlHelperFactory,
        urlRecordService,
        workContext,
        messageTemplatesSettings,
        paymentSettings,
        storeInformationSettings,
        taxSettings)
    {
        _qrPaymentSettings = qrPaymentSettings;
    }

    #endregion

}
