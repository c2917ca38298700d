/*
 * Builds the admin settings form for the invoice plugin and writes it back, following
 * nopCommerce's multi-store settings scheme. PrepareConfigurationModelAsync loads the settings for
 * the active store scope, asks the invoice service for the next invoice number and its formatted
 * preview, and copies every value into the model. When a single store is chosen, it also marks
 * which values that store overrides, and it fills the supplier country list.
 * SaveConfigurationAsync reverses this for the same scope: it copies the form back, recomputes the
 * next number, saves each value with its override flag, and clears the settings cache once at the
 * end. Each method reads the store scope itself, so the two share nothing but the injected
 * services.
 */
using Fendalia.Plugin.Widget.Invoice.Infrastructure.Settings;
using Fendalia.Plugin.Widget.Invoice.Presentation.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Services.Configuration;
using Nop.Services.Directory;

namespace Fendalia.Plugin.Widget.Invoice.Services.Implementations;

public class InvoiceConfigureService : IInvoiceConfigureService
{
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly IInvoiceService _invoiceService;

    public InvoiceConfigureService(
        ISettingService settingService,
        IStoreContext storeContext,
        ICountryService countryService,
        IWorkContext workContext,
        IInvoiceService invoiceService)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _countryService = countryService;
        _workContext = workContext;
        _invoiceService = invoiceService;
    }

    /// <summary>
    /// Builds the form model. The number placed in the form is the candidate returned by the
    /// invoice service, not the raw stored NextInvoiceNumber. Both the field and the preview
    /// therefore show the number the service derives for the current mask and scope.
    /// </summary>
    public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        // A scope of 0 means the shared settings for all stores; a positive value is a store id.
        // LoadSettingAsync returns that store's own values where they exist and the shared values
        // elsewhere.
        var activeStoreScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(activeStoreScope);

        // SaveConfigurationAsync passes the number submitted in the form through the same call, so
        // a saved number goes through the same derivation as the one displayed here.
        var nextCandidate = _invoiceService.ComputeNextNumberCandidate(
            settings.InvoiceNumberFormatMask,
            settings.NextInvoiceNumber,
            activeStoreScope);

        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = activeStoreScope,

            Enabled = settings.Enabled,
            AllowManualCreation = settings.AllowManualCreation,
            AutoCreateOnOrderCompleted = settings.AutoCreateOnOrderCompleted,

            InvoiceNumberFormatMask = settings.InvoiceNumberFormatMask,
            NextInvoiceNumber = nextCandidate,
            NextInvoicePreview = _invoiceService.ComputeNextNumberPreview(
                settings.InvoiceNumberFormatMask,
                nextCandidate
            ),

            SupplierCompanyName = settings.SupplierCompanyName,
            SupplierFirstName = settings.SupplierFirstName,
            SupplierLastName = settings.SupplierLastName,
            SupplierStreetAddress = settings.SupplierStreetAddress,
            SupplierCity = settings.SupplierCity,
            SupplierZipPostalCode = settings.SupplierZipPostalCode,
            SupplierCountryId = settings.SupplierCountryId,
            SupplierTaxId = settings.SupplierTaxId,
            SupplierVatId = settings.SupplierVatId,
            SupplierIsVatPayer = settings.SupplierIsVatPayer,
            SupplierBankAccount = settings.SupplierBankAccount,
            SupplierEmail = settings.SupplierEmail,
            SupplierPhone = settings.SupplierPhone,
            SupplierWeb = settings.SupplierWeb
        };

        // Override flags only mean something for a specific store; at scope 0 the model keeps
        // their default values. SettingExistsAsync reports whether a value is stored for this
        // store itself, and the form uses that to tick the checkbox showing that the store departs
        // from the shared value.
        if (activeStoreScope > 0)
        {
            model.Enabled_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.Enabled, activeStoreScope);

            model.AllowManualCreation_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.AllowManualCreation, activeStoreScope);

            model.AutoCreateOnOrderCompleted_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.AutoCreateOnOrderCompleted, activeStoreScope);

            model.InvoiceNumberFormatMask_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.InvoiceNumberFormatMask, activeStoreScope);

            // This flag reflects whether the store has its own stored NextInvoiceNumber. The
            // number shown in the field is the computed candidate, which may differ from that
            // stored value.
            model.NextInvoiceNumber_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.NextInvoiceNumber, activeStoreScope);

            model.SupplierCompanyName_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierCompanyName, activeStoreScope);

            model.SupplierFirstName_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierFirstName, activeStoreScope);

            model.SupplierLastName_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierLastName, activeStoreScope);

            model.SupplierStreetAddress_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierStreetAddress, activeStoreScope);

            model.SupplierCity_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierCity, activeStoreScope);

            model.SupplierZipPostalCode_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierZipPostalCode, activeStoreScope);

            model.SupplierCountryId_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierCountryId, activeStoreScope);

            model.SupplierTaxId_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierTaxId, activeStoreScope);

            model.SupplierVatId_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierVatId, activeStoreScope);

            model.SupplierIsVatPayer_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierIsVatPayer, activeStoreScope);

            model.SupplierBankAccount_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierBankAccount, activeStoreScope);

            model.SupplierEmail_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierEmail, activeStoreScope);

            model.SupplierPhone_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierPhone, activeStoreScope);

            model.SupplierWeb_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.SupplierWeb, activeStoreScope);
        }

        var workingLanguage = await _workContext.GetWorkingLanguageAsync();

        // The list holds only countries visible in the storefront, with names in the admin's
        // working language. If the saved SupplierCountryId is 0 or belongs to a hidden country, no
        // item is marked Selected.
        var countries = await _countryService.GetAllCountriesAsync(workingLanguage.Id, showHidden:false);

        // Each item's value is the country id as text. For example, with SupplierCountryId 5 only
        // the item whose Value is "5" is selected, and that value binds back to SupplierCountryId
        // on save.
        model.AvailableCountries = countries.Select(c => new SelectListItem
        {
            Text = c.Name,
            Value = c.Id.ToString(),
            Selected = c.Id == settings.SupplierCountryId
        }).ToList();

        return model;
    }

    /// <summary>
    /// Writes the form back to the settings of the store scope that is active at the time of
    /// saving. The override flags in the model only take effect when that scope is a specific
    /// store.
    /// </summary>
    public async Task SaveConfigurationAsync(ConfigurationModel model)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        // The settings are reloaded rather than built from the model, so the saved object carries
        // this scope's existing values for any property not assigned below.
        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(storeScope);
        
        settings.Enabled = model.Enabled;
        settings.AllowManualCreation = model.AllowManualCreation;
        settings.AutoCreateOnOrderCompleted = model.AutoCreateOnOrderCompleted;

        // The mask must be assigned before the number is computed, because the next call reads the
        // mask from settings. The new mask, not the previous one, decides which series the number
        // is checked against.
        settings.InvoiceNumberFormatMask = model.InvoiceNumberFormatMask;
        // The number typed in the form is raised above the highest number already issued in the
        // mask's series, so numbers issued since the page was loaded are not handed out again,
        // while a new series may still start low.
        settings.NextInvoiceNumber = _invoiceService.ComputeNextNumberCandidate(
            settings.InvoiceNumberFormatMask,
            model.NextInvoiceNumber,
            storeScope);

        settings.SupplierCompanyName = model.SupplierCompanyName;
        settings.SupplierFirstName = model.SupplierFirstName;
        settings.SupplierLastName = model.SupplierLastName;
        settings.SupplierStreetAddress = model.SupplierStreetAddress;
        settings.SupplierCity = model.SupplierCity;
        settings.SupplierZipPostalCode = model.SupplierZipPostalCode;
        settings.SupplierCountryId = model.SupplierCountryId;
        settings.SupplierTaxId = model.SupplierTaxId;
        settings.SupplierVatId = model.SupplierVatId;
        settings.SupplierIsVatPayer = model.SupplierIsVatPayer;
        settings.SupplierBankAccount = model.SupplierBankAccount;
        settings.SupplierEmail = model.SupplierEmail;
        settings.SupplierPhone = model.SupplierPhone;
        settings.SupplierWeb = model.SupplierWeb;

        // For scope 0, or when the override flag is set, this stores the value for that scope.
        // Otherwise it deletes the store-specific value, so the store falls back to the shared
        // one. The final false skips clearing the cache on each call; the cache is cleared once
        // after all writes.
        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.Enabled,
            model.Enabled_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.AllowManualCreation,
            model.AllowManualCreation_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.AutoCreateOnOrderCompleted,
            model.AutoCreateOnOrderCompleted_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.InvoiceNumberFormatMask,
            model.InvoiceNumberFormatMask_OverrideForStore,
            storeScope,
            false
        );

        // At a store scope with this override left unticked, the computed number is not kept for
        // that store. Its own row is removed, and the shared NextInvoiceNumber applies to it.
        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.NextInvoiceNumber,
            model.NextInvoiceNumber_OverrideForStore,
            storeScope,
            false
        );


        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierCompanyName,
            model.SupplierCompanyName_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierFirstName,
            model.SupplierFirstName_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierLastName,
            model.SupplierLastName_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierStreetAddress,
            model.SupplierStreetAddress_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierCity,
            model.SupplierCity_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierZipPostalCode,
            model.SupplierZipPostalCode_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierCountryId,
            model.SupplierCountryId_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierTaxId,
            model.SupplierTaxId_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierVatId,
            model.SupplierVatId_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierIsVatPayer,
            model.SupplierIsVatPayer_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierBankAccount,
            model.SupplierBankAccount_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierEmail,
            model.SupplierEmail_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierPhone,
            model.SupplierPhone_OverrideForStore,
            storeScope,
            false
        );

        await _settingService.SaveSettingOverridablePerStoreAsync(
            settings,
            x => x.SupplierWeb,
            model.SupplierWeb_OverrideForStore,
            storeScope,
            false
        );

        // This runs after every save because each save above skipped cache clearing. Without it,
        // code reading InvoiceSettings could keep getting the cached values from before this save.
        await _settingService.ClearCacheAsync();
    }
}
