/*
 * Reads and writes the plugin's QRPaymentSettings for the admin configuration page. Both methods
 * work on the active store scope. Prepare copies each setting into a ConfigurationModel, and for a
 * specific store it also records which settings have a store-specific value. It then adds one
 * entry per language holding four localizable texts. Save goes the other way: it copies the model
 * onto freshly loaded settings and stores each one per store or as shared, depending on its
 * override flag. It then writes the localized texts and clears the settings cache once at the end.
 */
using Fendalia.Plugin.Payments.QRPayment.Infrastructure.Settings;
using Fendalia.Plugin.Payments.QRPayment.Presentation.Models;
using Fendalia.Plugin.Payments.QRPayment.Services.Interfaces;
using Nop.Services.Configuration;
using Nop.Core;
using Nop.Services.Localization;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Payments.QRPayment.Services.Implementations;

public class QRPaymentService : IQRPaymentService
{
    /// <summary>
    /// Settings storage, store scope, language list and localized values are all reached through
    /// these injected services.
    /// </summary>
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ILanguageService _languageService;
    private readonly ILocalizationService _localizationService;

    public QRPaymentService(
        ISettingService settingService,
        IStoreContext storeContext,
        ILanguageService languageService,
        ILocalizationService localizationService)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _languageService = languageService;
        _localizationService = localizationService;
    }

    public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        // A scope of 0 means the shared, all-stores configuration, and a positive value is the id
        // of one store.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // For a specific store, loading falls back to the shared value wherever that store has no
        // value of its own, so the model shows the values the store actually uses.
        var settings = await _settingService.LoadSettingAsync<QRPaymentSettings>(storeScope);
        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            PaymentMethodEnabled = settings.PaymentMethodEnabled,
            ShowInstructionsAfterOrder = settings.ShowInstructionsAfterOrder,
            ShowInstructionsInOrderDetail = settings.ShowInstructionsInOrderDetail,
            UseQR = settings.UseQR,
            ShowQRAfterOrder = settings.ShowQRAfterOrder,
            ShowQRInOrderDetail = settings.ShowQRInOrderDetail,
            UseFallbackWidgetZone = settings.UseFallbackWidgetZone,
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
            AllowFee = settings.AllowFee,
            Fee = settings.Fee
        };

        // The override checkboxes only mean something for a specific store, so at scope 0 all the
        // _OverrideForStore flags keep their defaults.
        if (storeScope > 0)
        {
            // Each flag is true only when a value is stored for exactly this store, not when the
            // store inherits the shared value.
            model.PaymentMethodEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.PaymentMethodEnabled, storeScope);
            model.ShowInstructionsAfterOrder_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShowInstructionsAfterOrder, storeScope);
            model.ShowInstructionsInOrderDetail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShowInstructionsInOrderDetail, storeScope);
            model.UseQR_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UseQR, storeScope);
            model.ShowQRAfterOrder_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShowQRAfterOrder, storeScope);
            model.ShowQRInOrderDetail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ShowQRInOrderDetail, storeScope);
            model.UseFallbackWidgetZone_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UseFallbackWidgetZone, storeScope);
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

        // Passing true and 0 includes unpublished languages and does not filter by store, so every
        // language gets a locale entry.
        var languages = await _languageService.GetAllLanguagesAsync(true, 0);
        foreach (var lang in languages)
        {
            model.Locales.Add(new ConfigurationLocalizedModel
            {
                LanguageId = lang.Id,
                ShortDescription = await _localizationService.GetLocalizedSettingAsync(settings, x => x.ShortDescription, lang.Id, 0),
                MethodDescription = await _localizationService.GetLocalizedSettingAsync(settings, x => x.MethodDescription, lang.Id, 0),
                CheckoutInfo = await _localizationService.GetLocalizedSettingAsync(settings, x => x.CheckoutInfo, lang.Id, 0),
                AdditionalInfo = await _localizationService.GetLocalizedSettingAsync(settings, x => x.AdditionalInfo, lang.Id, 0),
            });
        }

        return model;
    }

    /// <summary>
    /// Must receive a model whose override flags were filled for the same store scope; otherwise
    /// the per-store decisions below apply to the wrong store.
    /// </summary>
    public async Task SaveConfigurationAsync(ConfigurationModel model)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Settings are loaded for the same scope before being changed, so the save calls below act
        // on an object tied to that scope.
        var settings = await _settingService.LoadSettingAsync<QRPaymentSettings>(storeScope);

        // Every model value is copied onto the settings object first, because each save call below
        // reads the value from this object's property, not from the model.
        settings.PaymentMethodEnabled = model.PaymentMethodEnabled;
        settings.ShowInstructionsAfterOrder = model.ShowInstructionsAfterOrder;
        settings.ShowInstructionsInOrderDetail = model.ShowInstructionsInOrderDetail;
        settings.UseQR = model.UseQR;
        settings.ShowQRAfterOrder = model.ShowQRAfterOrder;
        settings.ShowQRInOrderDetail = model.ShowQRInOrderDetail;
        settings.UseFallbackWidgetZone = model.UseFallbackWidgetZone;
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

        // When the flag is set, or the scope is 0, the value is stored for that scope. When a
        // store's flag is cleared, that store's own entry is removed, so it falls back to the
        // shared value. For example, with scope 3 and Fee_OverrideForStore false, store 3 then
        // uses the shared Fee. The last argument, false, skips clearing the cache on each call.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PaymentMethodEnabled, model.PaymentMethodEnabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShowInstructionsAfterOrder, model.ShowInstructionsAfterOrder_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShowInstructionsInOrderDetail, model.ShowInstructionsInOrderDetail_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseQR, model.UseQR_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShowQRAfterOrder, model.ShowQRAfterOrder_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShowQRInOrderDetail, model.ShowQRInOrderDetail_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseFallbackWidgetZone, model.UseFallbackWidgetZone_OverrideForStore, storeScope, false);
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

        // Each locale entry saves all four texts for its language. An empty Locales list leaves
        // the localized values untouched.
        foreach (var locale in model.Locales)
        {
            await _localizationService.SaveLocalizedSettingAsync(settings, x => x.ShortDescription, locale.LanguageId, locale.ShortDescription);
            await _localizationService.SaveLocalizedSettingAsync(settings, x => x.MethodDescription, locale.LanguageId, locale.MethodDescription);
            await _localizationService.SaveLocalizedSettingAsync(settings, x => x.CheckoutInfo, locale.LanguageId, locale.CheckoutInfo);
            await _localizationService.SaveLocalizedSettingAsync(settings, x => x.AdditionalInfo, locale.LanguageId, locale.AdditionalInfo);
        }

        // The single cache clear must come after all the writes above; otherwise cached settings
        // could still serve the old values.
        await _settingService.ClearCacheAsync();
    }
}
