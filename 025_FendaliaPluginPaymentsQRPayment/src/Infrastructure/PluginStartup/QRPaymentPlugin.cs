/*
 * Registers the QR payment method with the nopCommerce plugin system as both a payment method and
 * a widget, and drives it from an injected QRPaymentSettings instance. Checkout members read those
 * settings for the description, the handling fee and whether the payment info step is skipped.
 * Capture, refund, void and recurring calls return errors. Widget members choose the storefront
 * zones and the view component shown in each. A second class registers the plugin's services in
 * the dependency container.
 */
using Nop.Core.Domain.Orders;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using Microsoft.AspNetCore.Http;
using Fendalia.Plugin.Payments.QRPayment.Infrastructure.Settings;
using Fendalia.Plugin.Payments.QRPayment.Presentation.ViewComponents;
using Nop.Core;
using Payment = Nop.Core.Domain.Payments;
using Fendalia.Nop.Utils;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Fendalia.Plugin.Payments.QRPayment.Infrastructure.Events;
using Fendalia.Plugin.Payments.QRPayment.Services.Implementations;
using Fendalia.Plugin.Payments.QRPayment.Services.Interfaces;
using Nop.Services.Messages;
using System.Text.Json;
using Nop.Services.Stores;

namespace Fendalia.Plugin.Payments.QRPayment.Infrastructure.PluginStartup;

/// <summary>
/// Payment processing adds nothing to the order: ProcessPaymentAsync returns an empty result with
/// no errors, and PostProcessPaymentAsync has no body.
/// </summary>
public class QRPaymentPlugin : BasePlugin, IWidgetPlugin, IPaymentMethod
{
    #region Fields

    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly IStoreContext _storeContext;
    /// <summary>
    /// Settings are injected once per plugin instance, and every fee, widget-zone, skip and
    /// description decision below reads from this object.
    /// </summary>
    private readonly QRPaymentSettings _qRPaymentSettings;
    private readonly ILanguageService _languageService;

    #endregion

    #region Ctor

    public QRPaymentPlugin(
        ISettingService settingService,
        ILocalizationService localizationService,
        IWebHelper webHelper,
        IStoreContext storeContext,
        QRPaymentSettings qRPaymentSettings,
        ILanguageService languageService)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _storeContext = storeContext;
        _qRPaymentSettings = qRPaymentSettings;
        _languageService = languageService;
    }

    #endregion
    #region Methods

    /// <summary>
    /// Backs the SkipPaymentInfo property, so when SkipInfo is true checkout is told to skip the
    /// payment info step for this method.
    /// </summary>
    public bool SkipPaymentInfoCheck()
    {
        return _qRPaymentSettings.SkipInfo;
    }

    #endregion

    #region Methods
    /// <summary>
    /// Points the admin at the GET Configure action of QRPaymentController, under the store's base
    /// location.
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        return _webHelper.GetStoreLocation() + "Admin/QRPayment/Configure";
    }

    public override async Task InstallAsync()
    {
        _ = _storeContext.GetCurrentStore().Url;
        
        // Locale resources are written before the base install runs, through the shared helper
        // keyed on this plugin type. The same call in UpdateAsync refreshes them when the plugin
        // version changes.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<QRPaymentPlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        _ = _storeContext.GetCurrentStore().Url;
        
        await LocalizationHelper.AddOrUpdateLocalizationAsync<QRPaymentPlugin>(_localizationService, _languageService);

        await base.UpdateAsync(currentVersion, targetVersion);
    }

    /// <summary>
    /// Deletes the stored QRPaymentSettings and the locale resources under the plugin's resource
    /// prefix, then runs the base uninstall.
    /// </summary>
    public override async Task UninstallAsync()
    {
        //settings
        await _settingService.DeleteSettingAsync<QRPaymentSettings>();

        //locales
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.QRPayment");

        await base.UninstallAsync();
    }
    #endregion
    public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        var result = new ProcessPaymentResult();
        return Task.FromResult(result);
    }

    public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
    {

    }

    public Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart)
    {
        return Task.FromResult(false);
    }
    
    /// <summary>
    /// Returns the configured fee only when AllowFee is set. Fee is stored as text and parsed with
    /// the invariant culture, so "1.50" yields 1.50. Null, empty or non-numeric text falls back to
    /// 0 instead of throwing.
    /// </summary>
    public Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart)
    {
        if (_qRPaymentSettings.AllowFee)
        {
            decimal finalFee;
            if (!(decimal.TryParse(_qRPaymentSettings.Fee, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out finalFee)))
            {
                finalFee = 0;
            }
            return Task.FromResult(finalFee);
        }
        return Task.FromResult(decimal.Zero);
    }

    /// <summary>
    /// Capture, refund, void and both recurring operations always return a result carrying an
    /// error, which matches the Support* properties below that are all false.
    /// </summary>
    public Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
    {
        var result = new CapturePaymentResult();
        result.AddError("Capture method not supported");
        return Task.FromResult(result);
    }

    public Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
    {
        var result = new RefundPaymentResult();
        result.AddError("Refund method not supported");
        return Task.FromResult(result);
    }

    public Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
    {
        var result = new VoidPaymentResult();
        result.AddError("Void method not supported");
        return Task.FromResult(result);
    }

    public Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        var result = new ProcessPaymentResult();
        result.AddError("Recurring method not supported");
        return Task.FromResult(result);
    }

    public Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest)
    {
        var result = new CancelRecurringPaymentResult();
        result.AddError("Cancelling recurring orders not supported");
        return Task.FromResult(result);
    }

    /// <summary>
    /// Any non-null order may be post-processed again, while a null order throws
    /// ArgumentNullException.
    /// </summary>
    public Task<bool> CanRePostProcessPaymentAsync(Order order)
    {
        if (order == null)
            throw new ArgumentNullException(nameof(order));
        return Task.FromResult(true);
    }
    
    /// <summary>
    /// The form is never inspected: validation always passes with no warnings, and
    /// GetPaymentInfoAsync returns an empty request.
    /// </summary>
    public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
    {
        var warnings = new List<string>();
        return Task.FromResult<IList<string>>(warnings);
    }

    public Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
    {
        var paymentInfo = new ProcessPaymentRequest();
        return Task.FromResult(paymentInfo);
    }

    public Type GetPublicViewComponent()
    {
        return typeof(PaymentInfoViewComponent);
    }

    public Task<string> GetPaymentMethodDescriptionAsync()
    {
        return Task.FromResult(_qRPaymentSettings.ShortDescription);
    }

    public bool SupportCapture => false;

    public bool SupportPartiallyRefund => false;

    public bool SupportRefund => false;

    public bool SupportVoid => false;

    public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;

    public PaymentMethodType PaymentMethodType => PaymentMethodType.Redirection;

    public bool SkipPaymentInfo => SkipPaymentInfoCheck();

    public bool HideInWidgetList => false;

    /// <summary>
    /// CheckoutCompletedBottom is always returned. UseFallbackWidgetZone then picks either the
    /// order details page bottom or the billing address zone, so exactly two zones are listed.
    /// </summary>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        var returnValue = new List<string> { PublicWidgetZones.CheckoutCompletedBottom };
        if (_qRPaymentSettings.UseFallbackWidgetZone)
        {
            returnValue.Add(PublicWidgetZones.OrderDetailsPageBottom);
        }
        else
        {
            returnValue.Add(PublicWidgetZones.OrderDetailsBillingAddress);
        }
        return Task.FromResult<IList<string>>(returnValue);
    }

    // <inheritdoc />
    public Type GetWidgetViewComponent(string widgetZone)
    {
        // Both order-details zones map to the same component, so switching UseFallbackWidgetZone
        // only moves where it appears. Any zone not listed here yields null.
        if (widgetZone == PublicWidgetZones.CheckoutCompletedBottom)
        {
            return typeof(OrderSummaryViewComponent);
        } else if (widgetZone == PublicWidgetZones.OrderDetailsBillingAddress ||
                   widgetZone == PublicWidgetZones.OrderDetailsPageBottom)
        {
            return typeof(OrderDetailViewComponent);
        }
        
        return null;
    }
}

/// <summary>
/// Adds the plugin's message token provider and the QR payment service that the admin controller
/// depends on.
/// </summary>
class QRPaymentStartup : INopStartup
{
    /// <summary>
    /// Register services and interfaces
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // When several IMessageTokenProvider registrations exist, a single resolution returns the
        // last one registered. The Order of 9999 therefore affects which provider the container
        // hands out.
        services.AddTransient<IMessageTokenProvider, CustomOrderTokenProvider>();
        services.AddScoped<IQRPaymentService, QRPaymentService>();
    }

    /// <summary>
    /// Register HTTP request pipeline
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }
    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 9999;
}
