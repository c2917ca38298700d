// Stand-in for the shop host's web work and store contexts: who is visiting, in which language,
// in which store.
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;

namespace Nop.Web.Framework;

public partial class WebWorkContext : IWorkContext
{
    public const string CustomerCookieName = ".Nop.Customer";

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ICustomerService _customerService;
    private readonly ILanguageService _languageService;
    private readonly IStoreContext _storeContext;
    private Customer? _cachedCustomer;
    private Language? _cachedLanguage;
    private Nop.Core.Domain.Directory.Currency? _cachedCurrency;
    private readonly IRepository<Nop.Core.Domain.Directory.Currency> _currencyRepository;
    private readonly Nop.Services.Configuration.ISettingService _settingService;

    public WebWorkContext(IHttpContextAccessor httpContextAccessor, ICustomerService customerService,
        ILanguageService languageService, IStoreContext storeContext, IRepository<Nop.Core.Domain.Directory.Currency> currencyRepository,
        Nop.Services.Configuration.ISettingService settingService)
    {
        _currencyRepository = currencyRepository;
        _settingService = settingService;
        _httpContextAccessor = httpContextAccessor;
        _customerService = customerService;
        _languageService = languageService;
        _storeContext = storeContext;
    }

    /// <summary>
    /// This stub has no impersonation or search-engine crawler handling, unlike nopCommerce, where
    /// an administrator can act as another customer and crawler requests share a built-in account.
    /// </summary>
    public virtual async Task<Customer> GetCurrentCustomerAsync()
    {
        if (_cachedCustomer != null)
            return _cachedCustomer;

        var context = _httpContextAccessor.HttpContext;
        Customer? customer = null;

        // Without a request (a scheduled task) the work is done as the background task account.
        if (context == null)
            return _cachedCustomer = await _customerService.GetOrCreateBackgroundTaskUserAsync();

        // A signed-in customer is named by the sign-in cookie; a guest by the customer cookie.
        var signedIn = context?.User.Identity?.IsAuthenticated == true
            ? context.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value
            : null;
        if (Guid.TryParse(signedIn, out var signedInGuid))
            customer = await _customerService.GetCustomerByGuidAsync(signedInGuid);

        if (customer == null && Guid.TryParse(context?.Request.Cookies[CustomerCookieName], out var guestGuid))
        {
            customer = await _customerService.GetCustomerByGuidAsync(guestGuid);
            if (customer != null && await _customerService.IsRegisteredAsync(customer))
                customer = null;
        }

        if (customer == null || customer.Deleted || !customer.Active)
        {
            customer = new Customer { CustomerGuid = Guid.NewGuid(), Active = true, CreatedOnUtc = DateTime.UtcNow };
            await _customerService.InsertCustomerAsync(customer);
            var guests = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.GuestsRoleName);
            if (guests != null)
                await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = guests.Id });
            // The guest cookie always lasts one year here, while nopCommerce takes the cookie's
            // lifetime from its cookie settings.
            if (context != null && !context.Response.HasStarted)
                context.Response.Cookies.Append(CustomerCookieName, customer.CustomerGuid.ToString(),
                    new CookieOptions { HttpOnly = true, Expires = DateTimeOffset.UtcNow.AddYears(1) });
        }

        return _cachedCustomer = customer;
    }

    public virtual async Task<Language> GetWorkingLanguageAsync()
    {
        if (_cachedLanguage != null)
            return _cachedLanguage;

        // No browser language detection, language URL prefix or store mapping of languages is
        // applied here, though nopCommerce's work context can take each of these into account.
        var languages = await _languageService.GetAllLanguagesAsync();
        var customer = await GetCurrentCustomerAsync();
        var store = await _storeContext.GetCurrentStoreAsync();
        // The customer's choice first, then the store's default language, then the first one.
        _cachedLanguage = languages.FirstOrDefault(l => l.Id == customer.LanguageId)
            ?? languages.FirstOrDefault(l => l.Id == store?.DefaultLanguageId)
            ?? languages.FirstOrDefault();
        return _cachedLanguage!;
    }

    /// <summary>
    /// The customer's currency, else the store's primary currency.
    /// </summary>
    public virtual async Task<Nop.Core.Domain.Directory.Currency> GetWorkingCurrencyAsync()
    {
        if (_cachedCurrency != null)
            return _cachedCurrency;
        // Unlike nopCommerce, neither the working language's default currency nor store mapping of
        // currencies plays any part in choosing the currency here.
        var currencies = _currencyRepository.Table.Where(c => c.Published).OrderBy(c => c.DisplayOrder).ToList();
        var customer = await GetCurrentCustomerAsync();
        var primaryId = (await _settingService.LoadSettingAsync<Nop.Core.Domain.Directory.CurrencySettings>()).PrimaryStoreCurrencyId;
        _cachedCurrency = currencies.FirstOrDefault(c => c.Id == customer.CurrencyId)
            ?? currencies.FirstOrDefault(c => c.Id == primaryId)
            ?? currencies.FirstOrDefault();
        return _cachedCurrency!;
    }

    public virtual async Task SetWorkingCurrencyAsync(Nop.Core.Domain.Directory.Currency currency)
    {
        var customer = await GetCurrentCustomerAsync();
        customer.CurrencyId = currency?.Id;
        await _customerService.UpdateCustomerAsync(customer);
        _cachedCurrency = null;
    }

    public virtual async Task SetWorkingLanguageAsync(Language language)
    {
        var customer = await GetCurrentCustomerAsync();
        customer.LanguageId = language?.Id;
        await _customerService.UpdateCustomerAsync(customer);
        _cachedLanguage = null;
    }
}

public partial class WebStoreContext : IStoreContext
{
    public const string StoreScopeAttribute = "AdminAreaStoreScopeConfiguration";

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IRepository<Store> _storeRepository;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IServiceProvider _serviceProvider;
    private Store? _cachedStore;

    public WebStoreContext(IHttpContextAccessor httpContextAccessor, IRepository<Store> storeRepository,
        IGenericAttributeService genericAttributeService, IServiceProvider serviceProvider)
    {
        _httpContextAccessor = httpContextAccessor;
        _storeRepository = storeRepository;
        _genericAttributeService = genericAttributeService;
        _serviceProvider = serviceProvider;
    }

    public virtual Store GetCurrentStore()
    {
        if (_cachedStore != null)
            return _cachedStore;
        var stores = _storeRepository.Table.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).ToList();
        // Only the host in each store's Url is compared, whereas nopCommerce matches the request
        // against the store's list of hosts.
        var host = _httpContextAccessor.HttpContext?.Request.Host.Host;
        // The store whose URL names the requested host, else the first store.
        _cachedStore = stores.FirstOrDefault(s => host != null && Uri.TryCreate(s.Url, UriKind.Absolute, out var url) &&
                string.Equals(url.Host, host, StringComparison.InvariantCultureIgnoreCase))
            ?? stores.FirstOrDefault();
        return _cachedStore!;
    }

    public virtual Task<Store> GetCurrentStoreAsync() => Task.FromResult(GetCurrentStore());

    /// <summary>
    /// The store an administrator edits settings for: 0 (all stores) while the shop has one store,
    /// else the store chosen in the admin area.
    /// </summary>
    public virtual async Task<int> GetActiveStoreScopeConfigurationAsync()
    {
        var stores = _storeRepository.Table.ToList();
        if (stores.Count < 2)
            return 0;
        var workContext = (IWorkContext)_serviceProvider.GetService(typeof(IWorkContext))!;
        var customer = await workContext.GetCurrentCustomerAsync();
        var storeId = await _genericAttributeService.GetAttributeAsync<int>(customer, StoreScopeAttribute);
        return stores.Any(s => s.Id == storeId) ? storeId : 0;
    }
}
