// Stand-in for the shop host's message tokens: the values that replace %Group.Key% in e-mail
// templates. Only the order tokens are filled; the other services the host's constructor names
// are kept for subclasses.
using System.Globalization;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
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
using Nop.Services.News;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Seo;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace Nop.Services.Messages;

public interface IMessageTokenProvider
{
    Task AddOrderTokensAsync(IList<Token> tokens, Order order, int languageId, int vendorId = 0);
    Task<IEnumerable<string>> GetListOfAllowedTokensAsync(IEnumerable<string>? tokenGroups = null);
}

public partial class MessageTokenProvider : IMessageTokenProvider
{
    private static readonly Dictionary<string, string[]> _allowedTokens = new()
    {
        ["Order tokens"] = ["%Order.OrderNumber%", "%Order.CustomerFullName%", "%Order.CustomerEmail%", "%Order.OrderTotal%", "%Order.CreatedOn%"]
    };

    protected readonly IAddressService _addressService;

    public MessageTokenProvider(CatalogSettings catalogSettings,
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
    {
        _addressService = addressService;
    }

    /// <summary>
    /// The order's number, billing name and e-mail, total in the customer's currency and date.
    /// </summary>
    public virtual async Task AddOrderTokensAsync(IList<Token> tokens, Order order, int languageId, int vendorId = 0)
    {
        var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
        tokens.Add(new Token("Order.OrderNumber", order.CustomOrderNumber));
        tokens.Add(new Token("Order.CustomerFullName", $"{billingAddress?.FirstName} {billingAddress?.LastName}".Trim()));
        tokens.Add(new Token("Order.CustomerEmail", billingAddress?.Email));
        // This stub converts the total with the order's stored rate and writes it as a plain
        // number in the current thread's culture, followed by the currency code, ignoring
        // languageId. The host formats the total through its price formatter in the given
        // language.
        tokens.Add(new Token("Order.OrderTotal",
            $"{(order.OrderTotal * order.CurrencyRate).ToString("N2", CultureInfo.CurrentCulture)} {order.CustomerCurrencyCode}"));
        // The time stays in UTC here. The host converts it to the customer's time zone and formats
        // it in the culture of the given language.
        tokens.Add(new Token("Order.CreatedOn", order.CreatedOnUtc.ToString("g", CultureInfo.CurrentCulture)));
    }

    public virtual Task<IEnumerable<string>> GetListOfAllowedTokensAsync(IEnumerable<string>? tokenGroups = null) =>
        Task.FromResult(_allowedTokens.Where(group => tokenGroups == null || tokenGroups.Contains(group.Key)).SelectMany(group => group.Value));
}
