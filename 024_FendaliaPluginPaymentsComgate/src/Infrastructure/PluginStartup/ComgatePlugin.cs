using Fendalia.Nop.Utils;
using Fendalia.Plugin.Payments.Comgate.Infrastructure.Settings;
using Fendalia.Plugin.Payments.Comgate.Presentation.Models;
using Fendalia.Plugin.Payments.Comgate.Presentation.ViewComponents;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using System.Net.Http.Headers;
using System.Text;

namespace Fendalia.Plugin.Payments.Comgate.Infrastructure.PluginStartup;

/// <summary>
/// Represents the Comgate payment method implementation
/// </summary>
public class ComgatePlugin : BasePlugin, IPaymentMethod
{
    #region Fields

    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly IScheduleTaskService _myPluginTask;
    private readonly IStoreContext _storeContext;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IOrderService _orderService;
    private readonly IWorkContext _workContext;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IOrderProcessingService _orderProcessingService;
    private readonly ComgateSettings _comgateSettings;
    private readonly ILogger _logger;
    private readonly ILanguageService _languageService;
    #endregion

    #region Ctor

    public ComgatePlugin(ISettingService settingService, ILocalizationService localizationService,
        IWebHelper webHelper, IScheduleTaskService myPluginTask,
        IStoreContext storeContext, IHttpContextAccessor httpContextAccessor,
        IOrderService orderService, IWorkContext workContext,
        IOrderTotalCalculationService orderTotalCalculationService, IShoppingCartService shoppingCartService,
        IOrderProcessingService orderProcessingService, ComgateSettings comgateSettings, ILogger logger, ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _myPluginTask = myPluginTask;
        _storeContext = storeContext;
        _httpContextAccessor = httpContextAccessor;
        _orderService = orderService;
        _workContext = workContext;
        _orderTotalCalculationService = orderTotalCalculationService;
        _shoppingCartService = shoppingCartService;
        _orderProcessingService = orderProcessingService;
        _comgateSettings = comgateSettings;
        _logger = logger;
        _languageService = languageService;
    }

    #endregion

    #region Methods
    
    /// <summary>
    /// Checks SkipInfo field from configuration
    /// </summary>
    public bool SkipPaymentInfoCheck()
    {
        return _comgateSettings.SkipInfo;
    }

    #endregion

    #region Plugin Implementation

    /// <summary>
    /// Install the plugin
    /// </summary>
    public override async Task InstallAsync()
    {
        // Store URLs in nopCommerce end with a slash, which is why the default URLs below append
        // paths without adding one.
        string storeScope = _storeContext.GetCurrentStore().Url;
        var settings = new ComgateSettings
        {
            Identifier = "XXXXXX",
            Secret = "xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx",
            Url = "https://payments.comgate.cz/v1.0/create",
            IsTest = true,
            UrlPaid = $"{storeScope}checkout/completed",
            UrlPending = $"{storeScope}paymentPending",
            UrlCancelled = $"{storeScope}cancelPayment",
            UrlResult = $"{storeScope}handler",
            CancelledText = "Platba neproběhla úspěšně. Buď došlo k jejímu zrušení uživatelem, nebo vypršel časový limit na provedení platby.",
            PendingText = "Objednávka dokončena. Obchod ještě očekává informaci o výsledku platbu od platební brány Comgate.",
            MethodDescription = "Po dokončení objednávky budete přesměrování na stránku platební brány Comgate, kde si budete moci zvolit způsob platby.",
            
            SkipInfo = true
        };
        
        // Settings are saved before localization and base install so the configure page and
        // checkout text find stored values as soon as the plugin is marked installed.
        await _settingService.SaveSettingAsync(settings);
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ComgatePlugin>(_localizationService, _languageService);
        await base.InstallAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // GetStoreLocation returns a URL ending in a slash, so the admin path is appended
        // directly.
        return _webHelper.GetStoreLocation() + "Admin/Comgate/Configure";
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        string storeScope = _storeContext.GetCurrentStore().Url;
        
        // Re-running the localization helper on update adds resources introduced since the
        // installed version without reinstalling.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ComgatePlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    /// <summary>
    /// Uninstall the plugin
    /// </summary>
    public override async Task UninstallAsync()
    {
        //settings
        await _settingService.DeleteSettingAsync<ComgateSettings>();


        //locales
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.MyPlugin");

        await base.UninstallAsync();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether capture is supported
    /// </summary>
    public bool SupportCapture => false;

    /// <summary>
    /// Gets a value indicating whether partial refund is supported
    /// </summary>
    public bool SupportPartiallyRefund => false;

    /// <summary>
    /// Gets a value indicating whether refund is supported
    /// </summary>
    public bool SupportRefund => false;

    /// <summary>
    /// Gets a value indicating whether void is supported
    /// </summary>
    public bool SupportVoid => false;

    /// <summary>
    /// Gets a value indicating whether the customer can re-use the payment info
    /// </summary>
    public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;

    /// <summary>
    /// Gets a payment method type
    /// </summary>
    public PaymentMethodType PaymentMethodType => PaymentMethodType.Redirection;
    
    /// <summary>
    /// Gets a value indicating whether we should display a payment information page for this plugin
    /// </summary>
    public bool SkipPaymentInfo => SkipPaymentInfoCheck();

    #endregion
    

    #region Methods

    /// <summary>
    /// Process a payment
    /// </summary>
    /// <param name="processPaymentRequest">Payment info required for an order processing</param>
    /// <returns>Process payment result</returns>
    public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        var result = new ProcessPaymentResult();
        return Task.FromResult(result);
    }

    /// <summary>
    /// Post process payment (used by payment gateways that require redirecting to a third-party URL)
    /// </summary>
    /// <param name="postProcessPaymentRequest">Payment info required for an order processing</param>
    public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
    {
        // The client is disposed in the finally block, so it lives only for this one gateway call.
        var client = new HttpClient();
        try
        {
            client.DefaultRequestHeaders.Clear();
            
            // Settings are loaded for the order's store instead of using the injected instance,
            // so per-store credentials apply, the same ones the callback checks.
            var comgateSettings = await _settingService.LoadSettingAsync<ComgateSettings>(postProcessPaymentRequest.Order.StoreId);

            var merchantID = comgateSettings.Identifier;
            var password = comgateSettings.Secret;
            var customer = await _workContext.GetCurrentCustomerAsync();
            var email = customer.Email;
            var refId = customer.Id.ToString();
            decimal cartTotal = default(decimal);
            
            var language = await _workContext.GetWorkingLanguageAsync();
            string storeLanguageCode = language.UniqueSeoCode;
            
            string currencyCode = postProcessPaymentRequest.Order.CustomerCurrencyCode;

            // The amount is the placed order's total, not the live cart's, because the cart has
            // already been cleared once the order is placed; it is converted to the currency the
            // customer ordered in.
            cartTotal = postProcessPaymentRequest.Order.OrderTotal * postProcessPaymentRequest.Order.CurrencyRate;

            // The gateway takes the amount in minor units; for example 123.456 becomes 12345,
            // because the cast to int truncates instead of rounding.
            int price = (int)(cartTotal * 100);
            var priceString = price.ToString();

            var refID = postProcessPaymentRequest.Order.Id.ToString();
            var urlPaid = _storeContext.GetCurrentStore().Url;
            var isTest = comgateSettings.IsTest;
            var url = comgateSettings.Url;
            
            var data = new
            {
                merchant = merchantID,
                test = isTest ? "1" : "0",
                price = priceString,
                curr = currencyCode,
                refId = refID,
                payerId = refId,
                method = "ALL",
                email = email,
                prepareOnly = "1",
                lang = storeLanguageCode,
                secret = password
            };

            // The anonymous object's property names become the JSON keys the gateway reads, so
            // renaming them changes the request.
            var jsonPayload = JsonConvert.SerializeObject(data);
            var httpContent = new StringContent(jsonPayload, Encoding.UTF8);
            // Setting ContentType replaces the default text/plain header that StringContent sets,
            // keeping the UTF-8 encoding from the constructor.
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var response = await client.PostAsync(url, httpContent);

            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                Console.WriteLine("Payment created successfully.");
                Console.WriteLine("Response:");
                Console.WriteLine(responseContent);
                _logger.Information("Stav založení platby Comgate: " + responseContent);

                // Parse response content (HTTP-string)
                var parsedResponse = await ParseResponseAsync(responseContent);

                // Redirect URL
                string redirectUrl = parsedResponse.Redirect;
                if (parsedResponse.Code != 0 || string.IsNullOrEmpty(redirectUrl))
                {
                    _logger.Error("Založení platby Comgate selhalo: " + responseContent);
                    return;
                }
                // Redirect only sets the response; nopCommerce sends it when checkout finishes,
                // which takes the customer to the gateway page.
                _httpContextAccessor.HttpContext.Response.Redirect(redirectUrl);
            }
            else
            {
                Console.WriteLine("Failed to create payment. Status code: " + response.StatusCode);
            }
            
        } 
        finally
        {
            client?.Dispose();
        }
    }
    
    /// <summary>
    /// Parsuje HTTP-string a vrátí model založené platby
    /// </summary>
    public async Task<CreatePaymentModel> ParseResponseAsync(string responseContent)
    {
        CreatePaymentModel data =  new CreatePaymentModel();

        // The gateway replies with a URL-encoded string such as
        // code=0&message=OK&transId=AB12&redirect=https%3A%2F%2F...; each pair is split on its
        // first and only equals sign.
        var pairs = responseContent.Split('&');

        foreach (var pair in pairs)
        {
            var keyValue = pair.Split('=');
            // Pairs with no equals sign or with more than one are skipped, so a value that holds a
            // literal equals sign is dropped and not cut short.
            if (keyValue.Length == 2)
            {
                string key = keyValue[0];
                string value = keyValue[1];
                
                switch(key)
                {
                    case "code":
                        // int.Parse throws FormatException on a non-numeric code, which ends the
                        // whole parse.
                        data.Code = int.Parse(value);
                        break;
                    case "message":
                        data.Message = value;
                        break;
                    case "transId":
                        data.TransId = value;
                        break;
                    case "redirect":
                        // Only the redirect value is unescaped, because it is the one value used
                        // as a URL; the other values are kept encoded.
                        data.Redirect = Uri.UnescapeDataString(value);
                        break;
                }
            }
            
        }

        return await Task.FromResult(data);
    }

    /// <summary>
    /// Returns a value indicating whether payment method should be hidden during checkout
    /// </summary>
    /// <param name="cart">Shoping cart</param>
    /// <returns>true - hide; false - display.</returns>
    public Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart)
    {
        var result = false;
        return Task.FromResult(result);
    }

    /// <summary>
    /// Gets additional handling fee
    /// </summary>
    /// <param name="cart">Shoping cart</param>
    /// <returns>Additional handling fee</returns>
    public Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart)
    {
        return Task.FromResult(decimal.Zero);
    }

    /// <summary>
    /// Captures payment
    /// </summary>
    /// <param name="capturePaymentRequest">Capture payment request</param>
    /// <returns>Capture payment result</returns>
    public Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
    {
        var result = new CapturePaymentResult();
        result.AddError("Capture method not supported");
        return Task.FromResult(result);
    }

    /// <summary>
    /// Refunds a payment
    /// </summary>
    /// <param name="refundPaymentRequest">Request</param>
    /// <returns>Result</returns>
    public Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
    {
        var result = new RefundPaymentResult();
        result.AddError("Refund method not supported");
        return Task.FromResult(result);
    }

    /// <summary>
    /// Voids a payment
    /// </summary>
    /// <param name="voidPaymentRequest">Request</param>
    /// <returns>Result</returns>
    public Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
    {
        var result = new VoidPaymentResult();
        result.AddError("Void method not supported");
        return Task.FromResult(result);
    }
    
    /// <summary>
    /// Process recurring payment
    /// </summary>
    /// <param name="processPaymentRequest">Payment info required for an order processing</param>
    /// <returns>Process payment result</returns>
    public Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        var result = new ProcessPaymentResult();
        result.AddError("Recurring method not supported");
        return Task.FromResult(result);
    }

    /// <summary>
    /// Cancels a recurring payment
    /// </summary>
    /// <param name="cancelPaymentRequest">Request</param>
    /// <returns>Result</returns>
    public Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(
        CancelRecurringPaymentRequest cancelPaymentRequest)
    {
        var result = new CancelRecurringPaymentResult();
        result.AddError("Cancelling recurring orders not supported");
        return Task.FromResult(result);
    }

    /// <summary>
    /// Gets a value indicating whether customers can complete a payment after order is placed but not completed (for redirection payment methods)
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>Result</returns>
    public Task<bool> CanRePostProcessPaymentAsync(Order order)
    {
        // A null order throws; any existing order can be sent to the gateway again because this
        // always returns true.
        ArgumentNullException.ThrowIfNull(order);

        return Task.FromResult(true);
    }

    /// <summary>
    /// Validate payment form
    /// </summary>
    /// <param name="form">The parsed form values</param>
    /// <returns>List of validating errors</returns>
    public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
    {
        var warnings = new List<string>();

        return Task.FromResult<IList<string>>(warnings);
    }

    /// <summary>
    /// Get payment information
    /// </summary>
    /// <param name="form">The parsed form values</param>
    /// <returns>Payment info holder</returns>
    public Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
    {
        ProcessPaymentRequest result = new ProcessPaymentRequest();

        return Task.FromResult(result);
    }

    /// <summary>
    /// Gets a type of a view component for displaying plugin in public store
    /// </summary>
    /// <returns>View component type</returns>
    public Type GetPublicViewComponent()
    {
        return typeof(ComgateViewComponent);
    }
    
    /// <summary>
    /// Gets the description to display at checkout page
    /// </summary>
    /// <returns>Payment description</returns>
    public Task<string> GetPaymentMethodDescriptionAsync()
    {
        // The injected settings are used here, so the description always comes from the settings
        // that were injected, not from the active store scope.
        return Task.FromResult(_comgateSettings.MethodDescription);
    }
    
    #endregion
}
