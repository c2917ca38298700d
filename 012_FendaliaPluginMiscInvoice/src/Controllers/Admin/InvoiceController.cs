/*
 * Serves the admin configuration page for the invoice settings. The GET action loads
 * InvoiceSettings for the active store scope and copies each value into a ConfigurationModel. It
 * also marks which values have a store-specific override, adds a localized country list and a
 * preview of the next invoice number, then renders the plugin's Configure view. The POST action
 * reloads the same settings and overwrites them from the submitted model. It saves each one
 * according to its override flag, clears the settings cache once, and re-renders by calling the
 * GET action.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.Invoice.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Services.Customers;

namespace Fendalia.Plugin.Misc.Invoice.Controllers.Admin;

/// <summary>
/// The class is restricted to the admin area, and antiforgery tokens are validated on unsafe
/// requests. Both actions also check the current customer's admin role themselves.
/// </summary>
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
[AuthorizeAdmin(false)]
public class InvoiceController : BasePluginController
{
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly ICountryService _countryService;
    private readonly IWorkContext _workContext;
    private readonly ICustomerService _customerService;

    public InvoiceController(
        ILocalizationService localizationService,
        INotificationService notificationService,
        ISettingService settingService,
        IStoreContext storeContext,
        ICountryService countryService,
        IWorkContext workContext,
        ICustomerService customerService)
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _settingService = settingService;
        _storeContext = storeContext;
        _countryService = countryService;
        _workContext = workContext;
        _customerService = customerService;
    }

    /// <summary>
    /// Builds the page from the stored settings of the active store scope; the POST action also
    /// calls it to redisplay after saving.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        // Non-admin customers get the access-denied view before any setting is read.
        if (!await _customerService.IsAdminAsync(customer))
            return AccessDeniedView();

        // Scope 0 stands for the shared configuration of all stores; a positive value is one
        // store's id.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // For a store scope, values the store does not override fall back to the shared ones, so
        // the model shows the effective value either way.
        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(storeScope);

        // NextInvoicePreview is computed from the mask and counter just loaded, so it reflects the
        // saved mask, not unsaved edits in the form.
        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            Enabled = settings.Enabled,
            AllowManualCreation = settings.AllowManualCreation,
            AutoCreateOnOrderCompleted = settings.AutoCreateOnOrderCompleted,
            InvoiceNumberFormatMask = settings.InvoiceNumberFormatMask,
            NextInvoiceNumber = settings.NextInvoiceNumber,
            NextInvoicePreview = ComputeNextNumberPreview(settings.InvoiceNumberFormatMask, settings.NextInvoiceNumber),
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

        // Override flags only mean something for a specific store; at scope 0 they are left at
        // their defaults.
        if (storeScope > 0)
        {
            // Each flag is true when a store-specific value exists for that setting. For example,
            // with storeScope 3 and only SupplierEmail stored for store 3, only
            // SupplierEmail_OverrideForStore becomes true.
            model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Enabled, storeScope);
            model.AllowManualCreation_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.AllowManualCreation, storeScope);
            model.AutoCreateOnOrderCompleted_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.AutoCreateOnOrderCompleted, storeScope);
            model.InvoiceNumberFormatMask_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.InvoiceNumberFormatMask, storeScope);
            model.NextInvoiceNumber_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.NextInvoiceNumber, storeScope);
            model.SupplierCompanyName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierCompanyName, storeScope);
            model.SupplierFirstName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierFirstName, storeScope);
            model.SupplierLastName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierLastName, storeScope);
            model.SupplierStreetAddress_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierStreetAddress, storeScope);
            model.SupplierCity_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierCity, storeScope);
            model.SupplierZipPostalCode_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierZipPostalCode, storeScope);
            model.SupplierCountryId_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierCountryId, storeScope);
            model.SupplierTaxId_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierTaxId, storeScope);
            model.SupplierVatId_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierVatId, storeScope);
            model.SupplierIsVatPayer_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierIsVatPayer, storeScope);
            model.SupplierBankAccount_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierBankAccount, storeScope);
            model.SupplierEmail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierEmail, storeScope);
            model.SupplierPhone_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierPhone, storeScope);
            model.SupplierWeb_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SupplierWeb, storeScope);
        }

        // Country names are loaded for the admin's working language, and the entry whose Id equals
        // SupplierCountryId is preselected; with an id of 0, or one not in the list, nothing is
        // preselected.
        var workingLanguageId = (await _workContext.GetWorkingLanguageAsync()).Id;
        var countries = await _countryService.GetAllCountriesAsync(workingLanguageId);
        model.AvailableCountries = countries.Select(c => new SelectListItem
        {
            Text = c.Name,
            Value = c.Id.ToString(),
            Selected = c.Id == settings.SupplierCountryId
        }).ToList();

        // The "~" prefix makes the path resolve from the application root, so the plugin's own
        // view is used instead of the default lookup by controller name.
        return View("~" + InvoiceDefaults.PluginPath + "/Views/Configure.cshtml", model);
    }

    /// <summary>
    /// Saves the submitted settings for the active store scope; each override flag in the model
    /// decides whether a store-specific value is written or removed.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsAdminAsync(customer))
            return AccessDeniedView();

        // The scope is read again from the current admin context, not from
        // model.ActiveStoreScopeConfiguration.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(storeScope);

        // All 19 properties are overwritten from the form, including NextInvoiceNumber, so saving
        // sets the counter to whatever the form held. A new setting must be added here, in the GET
        // model, in the override checks and in the save calls below.
        settings.Enabled = model.Enabled;
        settings.AllowManualCreation = model.AllowManualCreation;
        settings.AutoCreateOnOrderCompleted = model.AutoCreateOnOrderCompleted;
        settings.InvoiceNumberFormatMask = model.InvoiceNumberFormatMask;
        settings.NextInvoiceNumber = model.NextInvoiceNumber;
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

        // At scope 0, or when the flag is set, the value is saved for that scope; otherwise the
        // store-specific value is deleted so the store falls back to the shared one. The final
        // false skips cache clearing here, leaving it to the single ClearCacheAsync call after all
        // 19 saves.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AllowManualCreation, model.AllowManualCreation_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AutoCreateOnOrderCompleted, model.AutoCreateOnOrderCompleted_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.InvoiceNumberFormatMask, model.InvoiceNumberFormatMask_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.NextInvoiceNumber, model.NextInvoiceNumber_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierCompanyName, model.SupplierCompanyName_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierFirstName, model.SupplierFirstName_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierLastName, model.SupplierLastName_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierStreetAddress, model.SupplierStreetAddress_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierCity, model.SupplierCity_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierZipPostalCode, model.SupplierZipPostalCode_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierCountryId, model.SupplierCountryId_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierTaxId, model.SupplierTaxId_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierVatId, model.SupplierVatId_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierIsVatPayer, model.SupplierIsVatPayer_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierBankAccount, model.SupplierBankAccount_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierEmail, model.SupplierEmail_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierPhone, model.SupplierPhone_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SupplierWeb, model.SupplierWeb_OverrideForStore, storeScope, false);

        // Because every save above skipped clearing, later reads could otherwise still see cached
        // values from before the save.
        await _settingService.ClearCacheAsync();

        // The message is queued before re-rendering so it appears on the page returned below.
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        // Calling the GET action reruns the admin check and reloads the settings, so the page
        // shows what was stored, with a fresh number preview.
        return await Configure();
    }

    /// <summary>
    /// Shows the mask as the next invoice number would look today in UTC. {yyyy}, {MM} and {dd} are
    /// replaced as text first, with month and day padded to two digits, and then string.Format
    /// fills {0} with nextNumber. For example, mask "INV-{yyyy}-{MM}/{0:D5}" with nextNumber 42 in
    /// March gives "INV-", the year, then "-03/00042".
    /// </summary>
    private static string ComputeNextNumberPreview(string mask, int nextNumber)
    {
        var now = DateTime.UtcNow;
        // Only null gets the default mask; an empty mask yields an empty preview, and a mask
        // without {0} leaves the number out.
        mask ??= "{yyyy}{0:D4}";
        // Replacements are exact and case-sensitive, so any other braced token, such as {yy} or
        // {1}, reaches string.Format unchanged and makes it throw a FormatException; literal
        // braces must be written as {{ and }}.
        var formatted = mask
            .Replace("{yyyy}", now.Year.ToString())
            .Replace("{MM}", now.Month.ToString("D2"))
            .Replace("{dd}", now.Day.ToString("D2"));
        return string.Format(formatted, nextNumber);
    }
}
