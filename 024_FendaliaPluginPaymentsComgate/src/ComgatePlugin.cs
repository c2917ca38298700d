/*
 * Connects nopCommerce checkout to the Comgate gateway as a redirection payment method.
 * InstallAsync seeds ComgateSettings with return URLs built from the current store URL, and
 * UpdateAsync only refreshes localization. At checkout ProcessPaymentAsync accepts the order
 * unchanged. PostProcessPaymentAsync then loads store-scoped settings, posts a JSON payment
 * request to the gateway, reads the reply through ParseResponseAsync and redirects the customer's
 * HTTP response to the returned URL. Capture, refund, void and recurring calls each return an
 * error result, matching the capability flags that are all false.
 */
using System;
using System.Collections.Generic;
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Payments.Comgate.Components;
using Fendalia.Plugin.Payments.Comgate.Models;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Plugin.Misc.PluginTemplate.Controllers;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Nop.Core.Domain.Customers;
using System.Threading.Tasks;
using Nop.Services.Catalog;
using Nop.Web.Models.Catalog;
using Microsoft.AspNetCore.Http.Features;
using System.Text.RegularExpressions;



namespace Fendalia.Plugin.Payments.Comgate;

/// <summary>
/// Only the redirect-based create flow is implemented, and every optional operation is reported as
/// unsupported.
/// </summary>
public class ComgatePlugin : BasePlugin, IPaymentMethod
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly IScheduleTaskService _myPluginTask;
    private readonly ComgateController _comgateController;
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
    /// Gets a recurring payment type of payment method
    /// </summary>
    public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;

    /// <summary>
    /// Gets a payment method type
    /// </summary>
    public PaymentMethodType PaymentMethodType => PaymentMethodType.Redirection;

    /// <summary>
    /// Gets a value indicating whether we should display a payment information page for this plugin
    /// </summary>
    public bool SkipPaymentInfo
    {
        // The value comes from the injected ComgateSettings.SkipInfo, not from a per-store
        // settings load.
        get { return SkipPaymentInfoCheck(); }
    }

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="settingService"></param>
    /// <param name="localizationService"></param>
    /// <param name="webHelper"></param>
    /// <param name="myPluginTask"></param>
    /// <param name="comgateController"></param>
    /// <param name="storeContext"></param>
    public ComgatePlugin(ISettingService settingService,
        ILocalizationService localizationService,
        IWebHelper webHelper,
        IScheduleTaskService myPluginTask,
        ComgateController comgateController,
        IStoreContext storeContext,
        IHttpContextAccessor httpContextAccessor,
        IOrderService orderService,
        IWorkContext workContext,
        IOrderTotalCalculationService orderTotalCalculationService,
        IShoppingCartService shoppingCartService,
        IOrderProcessingService orderProcessingService,
        ComgateSettings comgateSettings,
        ILogger logger,
        ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _myPluginTask = myPluginTask;
        _comgateController = comgateController;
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

    /// <summary>
    /// Public so the same flag can be read outside the property; it only returns SkipInfo.
    /// </summary>
    public bool SkipPaymentInfoCheck()
    {
        return _comgateSettings.SkipInfo;
    }

    public override async Task InstallAsync()
    {
        // The URL properties below append paths directly to this value, so they depend on it
        // ending with a separator: a store URL ending in '/' yields '<store>/checkout/completed'.
        var storeUrl = _storeContext.GetCurrentStore().Url;

        //settings
        var settings = new ComgateSettings
        {
            Identifier = "XXXXXX",
            Secret = "xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx",
            Url = "https://payments.comgate.cz/v1.0/create",
            IsTest = true,
            UrlPaid = $"{storeUrl}checkout/completed",
            UrlPending = $"{storeUrl}paymentPending",
            UrlCancelled = $"{storeUrl}cancelPayment",
            UrlResult = $"{storeUrl}handler",
            CancelledText = "Platba neproběhla úspěšně. Buď došlo k jejímu zrušení uživatelem, nebo vypršel časový limit na provedení platby.",
            PendingText = "Objednávka dokončena. Obchod ještě očekává informaci o výsledku platbu od platební brány Comgate.",
            MethodDescription = "Po dokončení objednávky budete přesměrování na stránku platební brány Comgate, kde si budete moci zvolit způsob platby.",
            SkipInfo = true
        };

        // Every property of the new object is saved as a setting; the return URLs are fixed here
        // from the install-time store URL and are not recomputed later.
        await _settingService.SaveSettingAsync(settings);
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ComgatePlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }


    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        // Builds the admin configuration route on top of the current store location.
        return _webHelper.GetStoreLocation() + "Admin/Comgate/Configure";
    }



    /// <summary>
    /// Update plugin
    /// </summary>
    /// <param name="currentVersion">Plugin current version in the database</param>
    /// <param name="targetVersion">Target plugin version (in the plugin descriptor)</param>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        var storeUrl = _storeContext.GetCurrentStore().Url;
        // Only the localization resources are re-applied on update; stored settings, including the
        // return URLs, are left as they are.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<ComgatePlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    /// <summary>
    /// Removes every ComgateSettings key before the locale resources and the base uninstall.
    /// </summary>
    public override async Task UninstallAsync()
    {
        //settings
        await _settingService.DeleteSettingAsync<ComgateSettings>();

        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.MyPlugin");


        await base.UninstallAsync();
    }

    //metody pro payment method

    public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // An empty result carries no errors, so the order is placed; the real payment starts after
        // placement, in PostProcessPaymentAsync.
        return Task.FromResult(new ProcessPaymentResult());
    }

    /// <summary>
    /// Runs after the order is placed: builds the gateway request, sends it, and on a valid reply
    /// redirects the current response. On any failure it returns without redirecting and does not
    /// throw for gateway errors.
    /// </summary>
    public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
    {
        var httpClient = new HttpClient();
        try
        {
            httpClient.DefaultRequestHeaders.Clear();
            // Settings are loaded for the active store scope here, so per-store overrides apply,
            // unlike the injected _comgateSettings used elsewhere.
            int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var comgateSettings = await _settingService.LoadSettingAsync<ComgateSettings>(storeScope);
            string merchantID = comgateSettings.Identifier;
            string password = comgateSettings.Secret;


            Customer currentCustomer = await _workContext.GetCurrentCustomerAsync();
            string email = currentCustomer.Email;
            // The customer Id is sent as payerId, while the order Id below is sent as refId.
            string refId = currentCustomer.Id.ToString();

            decimal cartTotal = 0;

            Language currentLanguage = await _workContext.GetWorkingLanguageAsync();
            string storeLanguageCode = currentLanguage.UniqueSeoCode;

            Currency activeCurrency = await _workContext.GetWorkingCurrencyAsync();
            // The currency sent is the one stored on the order, not the current working currency.
            string currencyCode = postProcessPaymentRequest.Order.CustomerCurrencyCode;


            // The total is the order total converted to the currency the customer ordered in.
            cartTotal = postProcessPaymentRequest.Order.OrderTotal * postProcessPaymentRequest.Order.CurrencyRate;
            // Converts to minor units and truncates toward zero: a converted total of 123.456
            // gives 12345.6, which becomes 12345. A value outside the int range makes the decimal
            // cast throw an OverflowException.
            int tempPrice = (int)(cartTotal * 100);
            string price = tempPrice.ToString();

            string orderId = postProcessPaymentRequest.Order.Id.ToString();
            var storeurl = _storeContext.GetCurrentStore().Url;
            var test = comgateSettings.IsTest;

            var url = comgateSettings.Url;

            // prepareOnly "1" asks the gateway to prepare the payment and answer with a redirect
            // address, which the code below requires. The test flag is sent as "1" or "0".
            var data = new
            {
                merchant = merchantID,
                test = test ? "1" : "0",
                price = price,
                curr = currencyCode,
                refId = orderId,
                payerId = refId,
                method = "ALL",
                email = email,
                prepareOnly = "1",
                lang = storeLanguageCode,
                secret = password
            };

            // StringContent first sets a text/plain content type with a UTF-8 charset; the next
            // line replaces it with plain application/json.
            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await httpClient.PostAsync(url, content);

            // A non-success HTTP status only writes to the console, so the method ends without
            // redirecting.
            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                Console.WriteLine("Payment created successfully.");
                Console.WriteLine("Response:");
                Console.WriteLine(responseContent);
                _logger.Information("Stav založení platby Comgate: " + responseContent);
                // The gateway reply is read as ampersand-separated key=value pairs, not as JSON.
                var payment = await ParseResponseAsync(responseContent);
                var redirectUri = payment.Redirect;
                // A code of 0 is treated as success; any other code, or a missing redirect, is
                // logged as an error and the customer is not redirected.
                if (payment.Code != 0 || string.IsNullOrEmpty(redirectUri))
                {
                    _logger.Error("Založení platby Comgate selhalo: " + responseContent);
                    return;
                }
                // Sets a redirect on the current HTTP response, so this needs a live HttpContext.
                _httpContextAccessor.HttpContext.Response.Redirect(redirectUri);
            }
            else
            {
                Console.WriteLine("Failed to create payment. Status code: " + response.StatusCode);
            }
        }
        finally
        {
            // A new HttpClient is created per call and disposed here, even when an exception
            // escapes.
            httpClient?.Dispose();
        }
    }

    /// <summary>
    /// Splits on '&amp;' and then on '='. Only pairs that yield exactly two pieces are used, so
    /// "a=b=c" is skipped. Unknown keys are ignored, and a repeated key keeps its last value. An
    /// empty string yields one empty part, which is skipped, so a default model comes back. A
    /// non-numeric code makes int.Parse throw.
    /// </summary>
    public async Task<CreatePaymentModel> ParseResponseAsync(string responseContent)
    {
        var response = new CreatePaymentModel();
        var parts = responseContent.Split('&');
        foreach (var part in parts)
        {
            var keyValue = part.Split('=');
            if (keyValue.Length == 2)
            {
                var key = keyValue[0];
                var value = keyValue[1];
                switch (key)
                {
                    case "code":
                        response.Code = int.Parse(value);
                        break;
                    case "message":
                        response.Message = value;
                        break;
                    case "transId":
                        response.TransId = value;
                        break;
                    case "redirect":
                        // Only the redirect value is percent-decoded; message and transId keep
                        // their raw encoding. UnescapeDataString does not turn '+' into a space.
                        response.Redirect = Uri.UnescapeDataString(value);
                        break;
                }
            }
        }

        // Parsing is synchronous; the returned task is already complete.
        return await Task.FromResult(response);
    }

    /// <summary>
    /// The method is never hidden, whatever the cart holds.
    /// </summary>
    public Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// No extra fee is added for this method.
    /// </summary>
    public Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart)
    {
        return Task.FromResult(decimal.Zero);
    }

    public Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
    {
        // Capture method implementation
        var result = new CapturePaymentResult();
        // Matches SupportCapture being false; the error makes the platform report the operation as
        // failed.
        result.AddError("Capture method not supported");
        return Task.FromResult(result);
    }

    public Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
    {
        // Refund method implementation
        var result = new RefundPaymentResult();
        result.AddError("Refund method not supported");
        return Task.FromResult(result);
    }

    public Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
    {
        // Void method implementation
        var result = new VoidPaymentResult();
        result.AddError("Void method not supported");
        return Task.FromResult(result);
    }

    public Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // Recurring payment method implementation
        var result = new ProcessPaymentResult();
        result.AddError("Recurring method not supported");
        return Task.FromResult(result);
    }

    public Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest)
    {
        // Recurring payment method implementation
        var result = new CancelRecurringPaymentResult();
        result.AddError("Cancelling recurring orders not supported");
        return Task.FromResult(result);
    }

    /// <summary>
    /// Returns true for any non-null order, which lets the platform offer the customer a repeat of
    /// PostProcessPaymentAsync for that order.
    /// </summary>
    public Task<bool> CanRePostProcessPaymentAsync(Order order)
    {
        if (order == null)
            throw new ArgumentNullException(nameof(order));

        return Task.FromResult(true);
    }


    /// <summary>
    /// The payment info form has no fields to check, so the warning list is always empty.
    /// </summary>
    public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
    {
        var warnings = new List<string>();
        return Task.FromResult<IList<string>>(warnings);
    }

    /// <summary>
    /// No form data is carried into the payment request.
    /// </summary>
    public Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
    {
        return Task.FromResult(new ProcessPaymentRequest());
    }

    public Type GetPublicViewComponent()
    {
        // The view component renders this method's public payment info view.
        return typeof(ComgateViewComponent);
    }
    
    public Task<string> GetPaymentMethodDescriptionAsync()
    {
        // Read from the injected settings, like SkipPaymentInfo.
        return Task.FromResult(_comgateSettings.MethodDescription);
    }
}
