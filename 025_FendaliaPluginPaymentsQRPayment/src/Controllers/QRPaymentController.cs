/*
 * Lets an administrator view and edit the QR payment plugin's settings for the active store scope.
 * The GET Configure loads QRPaymentSettings for that scope and copies every field into a
 * ConfigurationModel. When one store is selected, it also marks which fields have a store-specific
 * value, and it adds per-language texts for four descriptive fields. The POST Configure checks the
 * payment-method permission and copies the posted values back. It then saves each field per store
 * according to its override flag, saves the localized texts, clears the settings cache once and
 * renders the GET page again.
 */
using Microsoft.AspNetCore.Mvc;
using Fendalia.Plugin.Payments.QRPayment;
using Fendalia.Plugin.Payments.QRPayment.Models;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Payments.QRPayment.Controllers;

/// <summary>
/// Admin area only; POST requests must carry a valid antiforgery token.
/// </summary>
[AuthorizeAdmin]
[Area(Nop.Web.Framework.AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class QRPaymentController : BasePluginController
{
    /// <summary>
    /// Services are injected once; the settings object itself is loaded on each request for the
    /// active store scope rather than injected like in the view components.
    /// </summary>
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IPermissionService _permissionService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ILanguageService _languageService;

    public QRPaymentController(ILocalizationService localizationService,
        INotificationService notificationService,
        IPermissionService permissionService,
        ISettingService settingService,
        IStoreContext storeContext,
        ILanguageService languageService)
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _permissionService = permissionService;
        _settingService = settingService;
        _storeContext = storeContext;
        _languageService = languageService;
    }

    /// <summary>
    /// Builds the edit form; it also serves as the response after a save and after failed
    /// validation.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
        // 0 stands for the all-stores configuration, a positive value for one chosen store.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // For a chosen store, values stored for that store win and the shared values fill the
        // rest.
        var settings = await _settingService.LoadSettingAsync<QRPaymentSettings>(storeScope);

        // Every setting field is mirrored one to one; a new setting needs a line here, an override
        // flag below and a matching line in the POST action.
        var model = new ConfigurationModel
        {
            PaymentMethodEnabled = settings.PaymentMethodEnabled,
            ShowInstructionsAfterOrder = settings.ShowInstructionsAfterOrder,
            ShowInstructionsInOrderDetail = settings.ShowInstructionsInOrderDetail,
            UseQR = settings.UseQR, 
            ShowQRAfterOrder = settings.ShowQRAfterOrder,
            ShowQRInOrderDetail = settings.ShowQRInOrderDetail,
            QRSize = settings.QRSize,
            QRMessage = settings.QRMessage, 
            MethodName = settings.MethodName,
            ShortDescription = settings.ShortDescription,
            MethodDescription = settings.MethodDescription,
            CheckoutInfo = settings.CheckoutInfo,
            AdditionalInfo = settings.AdditionalInfo,
            SkipInfo = settings.SkipInfo,
            BankAccountNumber = settings.BankAccountNumber,
            BankCode = settings.BankCode,
            ReceiverName = settings.ReceiverName,
            ActiveStoreScopeConfiguration = storeScope,
            AllowFee = settings.AllowFee,
            Fee = settings.Fee
        };

        // Override flags only matter for a specific store; at scope 0 they keep their defaults.
        if (storeScope > 0)
        {
            // Each flag is true when that field has a value stored for this store itself rather
            // than inherited from the shared settings.
            model.PaymentMethodEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.PaymentMethodEnabled, storeScope);
            model.ShowInstructionsAfterOrder_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShowInstructionsAfterOrder, storeScope);
            model.ShowInstructionsInOrderDetail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShowInstructionsInOrderDetail, storeScope);
            model.UseQR_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UseQR, storeScope);
            model.ShowQRAfterOrder_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShowQRAfterOrder, storeScope);
            model.ShowQRInOrderDetail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShowQRInOrderDetail, storeScope);
            model.QRSize_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.QRSize, storeScope);
            model.QRMessage_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.QRMessage, storeScope);
            model.MethodName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MethodName, storeScope);
            model.ShortDescription_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShortDescription, storeScope);
            model.MethodDescription_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MethodDescription, storeScope);
            model.CheckoutInfo_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.CheckoutInfo, storeScope);
            model.AdditionalInfo_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.AdditionalInfo, storeScope);
            model.SkipInfo_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SkipInfo, storeScope);
            model.BankAccountNumber_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.BankAccountNumber, storeScope);
            model.BankCode_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.BankCode, storeScope);
            model.ReceiverName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ReceiverName, storeScope);
            model.AllowFee_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.AllowFee, storeScope);
            model.Fee_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Fee, storeScope);
        }

        // Passing true includes hidden languages too, so every language gets its own editing slot.
        foreach (var lang in await _languageService.GetAllLanguagesAsync(true))
        {
            // Localized texts are read with a fixed 0 in place of storeScope, so they do not vary
            // by the chosen store.
            model.Locales.Add(new ConfigurationLocalizedModel
            {
                LanguageId = lang.Id,
                ShortDescription = await _localizationService.GetLocalizedSettingAsync(settings, x => x.ShortDescription, lang.Id, 0, true, true),
                MethodDescription = await _localizationService.GetLocalizedSettingAsync(settings, x => x.MethodDescription, lang.Id, 0, true, true),
                CheckoutInfo = await _localizationService.GetLocalizedSettingAsync(settings, x => x.CheckoutInfo, lang.Id, 0, true, true),
                AdditionalInfo = await _localizationService.GetLocalizedSettingAsync(settings, x => x.AdditionalInfo, lang.Id, 0, true, true)
            });
        }

        return View("~" + QRPaymentDefaults.PluginPath + "Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // The permission is checked before anything is read or written; failing it returns the
        // access denied view and saves nothing.
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS))
            return AccessDeniedView();

        // On invalid input nothing is saved and the GET action rebuilds the page, with the
        // validation errors still in ModelState.
        if (!ModelState.IsValid)
            return await Configure();

        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Loaded for the same scope the GET used, so the saves below write into that scope.
        var settings = await _settingService.LoadSettingAsync<QRPaymentSettings>(storeScope);
        
        // All fields are copied onto the settings object first; the per-store saves below then
        // read each value from it.
        settings.PaymentMethodEnabled = model.PaymentMethodEnabled;
        settings.ShowInstructionsAfterOrder = model.ShowInstructionsAfterOrder;
        settings.ShowInstructionsInOrderDetail = model.ShowInstructionsInOrderDetail;
        settings.UseQR = model.UseQR;
        settings.ShowQRAfterOrder = model.ShowQRAfterOrder;
        settings.ShowQRInOrderDetail = model.ShowQRInOrderDetail;
        settings.QRSize = model.QRSize;
        settings.QRMessage = model.QRMessage;
        settings.MethodName = model.MethodName;
        settings.ShortDescription = model.ShortDescription;
        settings.MethodDescription = model.MethodDescription;
        settings.CheckoutInfo = model.CheckoutInfo;
        settings.AdditionalInfo = model.AdditionalInfo;
        settings.SkipInfo = model.SkipInfo;
        settings.BankAccountNumber = model.BankAccountNumber;
        settings.BankCode = model.BankCode;
        settings.ReceiverName = model.ReceiverName;
        settings.AllowFee = model.AllowFee;
        settings.Fee = model.Fee;

        // Per field: when the override box is ticked or storeScope is 0, the value is stored for
        // storeScope; otherwise a store-specific value is removed. For example, at storeScope 2
        // with Fee unticked, store 2 falls back to the shared Fee. The final false skips cache
        // clearing on each call.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PaymentMethodEnabled, model.PaymentMethodEnabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShowInstructionsAfterOrder, model.ShowInstructionsAfterOrder_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShowInstructionsInOrderDetail, model.ShowInstructionsInOrderDetail_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseQR, model.UseQR_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShowQRAfterOrder, model.ShowQRAfterOrder_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShowQRInOrderDetail, model.ShowQRInOrderDetail_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.QRSize, model.QRSize_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.QRMessage, model.QRMessage_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MethodName, model.MethodName_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShortDescription, model.ShortDescription_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MethodDescription, model.MethodDescription_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.CheckoutInfo, model.CheckoutInfo_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AdditionalInfo, model.AdditionalInfo_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SkipInfo, model.SkipInfo_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.BankAccountNumber, model.BankAccountNumber_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.BankCode, model.BankCode_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ReceiverName, model.ReceiverName_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AllowFee, model.AllowFee_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Fee, model.Fee_OverrideForStore, storeScope, false);

        // Localized texts are saved per language only, with no store scope, for the same four
        // fields the GET action reads.
        foreach (var locale in model.Locales)
        {
            await _localizationService.SaveLocalizedSettingAsync(settings, x => x.ShortDescription, locale.LanguageId, locale.ShortDescription);
            await _localizationService.SaveLocalizedSettingAsync(settings, x => x.MethodDescription, locale.LanguageId, locale.MethodDescription);
            await _localizationService.SaveLocalizedSettingAsync(settings, x => x.CheckoutInfo, locale.LanguageId, locale.CheckoutInfo);
            await _localizationService.SaveLocalizedSettingAsync(settings, x => x.AdditionalInfo, locale.LanguageId, locale.AdditionalInfo);
        }

        // The cache is cleared once here because every save above passed false for clearing.
        await _settingService.ClearCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Rendering through the GET action reloads the just-saved settings, so the form shows what
        // is now stored.
        return await Configure();
    }
}
