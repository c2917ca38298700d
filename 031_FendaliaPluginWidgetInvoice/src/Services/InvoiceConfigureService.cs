/*
 * Backs the plugin's admin configuration page. PrepareConfigurationModelAsync reads
 * InvoiceSettings for the active store scope into a ConfigurationModel, and SaveConfigurationAsync
 * writes an edited model back under the scope that is active at save time. The next invoice number
 * goes through IInvoiceService.ComputeNextNumberCandidate both on load and on save, so the shown
 * value, its preview and the stored value all come from the same calculation. Each property's
 * per-store override flag is read with SettingExistsAsync on load and honoured on save, one
 * property at a time.
 */
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Plugin.Widget.Invoice.Interfaces;
using Fendalia.Plugin.Widget.Invoice.Models;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Services.Configuration;
using Nop.Services.Directory;

namespace Fendalia.Plugin.Widget.Invoice.Services
{
    public class InvoiceConfigureService : IInvoiceConfigureService
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ICountryService _countryService;
        private readonly IWorkContext _workContext;
        /// <summary>
        /// Used here only to compute the next-number candidate and its preview, never to create or
        /// change invoices.
        /// </summary>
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
        /// Builds the form model in three stages: setting values, then override flags only for a
        /// single store, then the country list; nothing is written.
        /// </summary>
        public async Task<ConfigurationModel> PrepareConfigurationModelAsync()
        {
            // The scope is resolved before loading because LoadSettingAsync returns the values in
            // effect for that scope; 0 is the all-stores configuration.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // For a scope above 0, properties with a store-specific entry come from that store and
            // the rest fall back to the all-stores values.
            var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(storeScope);

            // The candidate, not the raw stored NextInvoiceNumber, is put into the model, so the
            // form shows the number the save path would store if nothing is issued in between.
            var nextInvoiceNumberCandidate = _invoiceService.ComputeNextNumberCandidate(
                settings.InvoiceNumberFormatMask,
                settings.NextInvoiceNumber,
                storeScope);

            // NextInvoicePreview is formatted from the same candidate as NextInvoiceNumber, so the
            // preview and the editable number agree when the page opens.
            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                Enabled = settings.Enabled,
                AllowManualCreation = settings.AllowManualCreation,
                AutoCreateOnOrderCompleted = settings.AutoCreateOnOrderCompleted,
                InvoiceNumberFormatMask = settings.InvoiceNumberFormatMask,
                NextInvoiceNumber = nextInvoiceNumberCandidate,
                NextInvoicePreview = _invoiceService.ComputeNextNumberPreview(settings.InvoiceNumberFormatMask, nextInvoiceNumberCandidate),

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

            // Override flags only matter when a single store is being edited; at scope 0 no
            // lookups are made and the flags keep the model's defaults.
            if (storeScope > 0)
            {
                // SettingExistsAsync reports whether a store-specific entry exists for this
                // property, which sets the override checkbox; the type argument has to match the
                // property's type (bool, string or int), as the lambda is typed by it.
                model.Enabled_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, bool>(settings, x => x.Enabled, storeScope);

                model.AllowManualCreation_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, bool>(settings, x => x.AllowManualCreation, storeScope);

                model.AutoCreateOnOrderCompleted_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, bool>(settings, x => x.AutoCreateOnOrderCompleted, storeScope);

                model.InvoiceNumberFormatMask_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.InvoiceNumberFormatMask, storeScope);

                // NextInvoiceNumber is overridable like any other property, so a store can hold
                // its own next number apart from the all-stores value.
                model.NextInvoiceNumber_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, int>(settings, x => x.NextInvoiceNumber, storeScope);

                // The supplier fields follow the same pattern; each one is a separate awaited
                // SettingExistsAsync call, 19 in all for a store scope.
                model.SupplierCompanyName_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierCompanyName, storeScope);

                model.SupplierFirstName_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierFirstName, storeScope);

                model.SupplierLastName_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierLastName, storeScope);

                model.SupplierStreetAddress_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierStreetAddress, storeScope);

                model.SupplierCity_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierCity, storeScope);

                model.SupplierZipPostalCode_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierZipPostalCode, storeScope);

                model.SupplierCountryId_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, int>(settings, x => x.SupplierCountryId, storeScope);

                model.SupplierTaxId_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierTaxId, storeScope);

                model.SupplierVatId_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierVatId, storeScope);

                model.SupplierIsVatPayer_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, bool>(settings, x => x.SupplierIsVatPayer, storeScope);

                model.SupplierBankAccount_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierBankAccount, storeScope);

                model.SupplierEmail_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierEmail, storeScope);

                model.SupplierPhone_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierPhone, storeScope);

                model.SupplierWeb_OverrideForStore =
                    await _settingService.SettingExistsAsync<InvoiceSettings, string>(settings, x => x.SupplierWeb, storeScope);
            }

            // The working language is passed so the country names come back in the admin's
            // language for the dropdown text.
            var languageId = (await _workContext.GetWorkingLanguageAsync()).Id;
            var countries = await _countryService.GetAllCountriesAsync(languageId);

            // Value holds the country id as text so the posted choice binds back into
            // SupplierCountryId; if the stored id is 0 or matches no country, no item is marked
            // selected.
            model.AvailableCountries = countries
                .Select(c => new SelectListItem
                {
                    Text = c.Name,
                    Value = c.Id.ToString(),
                    Selected = c.Id == settings.SupplierCountryId
                })
                .ToList();

            return model;
        }

        /// <summary>
        /// The scope is read again here rather than taken from the model, so whichever store scope
        /// is active at submit time receives the values.
        /// </summary>
        public async Task SaveConfigurationAsync(ConfigurationModel model)
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(storeScope);

            // Every property on settings is overwritten from the model before any save call; the
            // save calls below only decide, per property, whether the value lands at store level
            // or all-stores level.
            settings.Enabled = model.Enabled;
            settings.AllowManualCreation = model.AllowManualCreation;
            settings.AutoCreateOnOrderCompleted = model.AutoCreateOnOrderCompleted;
            // The candidate below is computed against the submitted mask, not the previously
            // stored one, so changing the mask evaluates the number in the new mask's series.
            settings.InvoiceNumberFormatMask = model.InvoiceNumberFormatMask;
            // The submitted number is raised above the highest number already issued in the mask's
            // series, so numbers issued since the form loaded are not handed out again.
            settings.NextInvoiceNumber = _invoiceService.ComputeNextNumberCandidate(model.InvoiceNumberFormatMask, model.NextInvoiceNumber, storeScope);

            settings.SupplierCompanyName = model.SupplierCompanyName;
            settings.SupplierFirstName = model.SupplierFirstName;
            settings.SupplierLastName = model.SupplierLastName;
            settings.SupplierStreetAddress = model.SupplierStreetAddress;
            settings.SupplierCity = model.SupplierCity;
            settings.SupplierZipPostalCode = model.SupplierZipPostalCode;
            // Arrives as the id chosen in the country dropdown built in
            // PrepareConfigurationModelAsync.
            settings.SupplierCountryId = model.SupplierCountryId;
            settings.SupplierTaxId = model.SupplierTaxId;
            settings.SupplierVatId = model.SupplierVatId;
            settings.SupplierIsVatPayer = model.SupplierIsVatPayer;
            settings.SupplierBankAccount = model.SupplierBankAccount;
            settings.SupplierEmail = model.SupplierEmail;
            settings.SupplierPhone = model.SupplierPhone;
            settings.SupplierWeb = model.SupplierWeb;

            // Passing false for clearCache skips cache clearing on each call, leaving one
            // ClearCacheAsync at the end for all 19 writes. At scope 0, or with the override flag
            // set, the value is saved for the scope; at a store scope with the flag cleared, the
            // store-level entry is removed so the all-stores value applies again.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AllowManualCreation, model.AllowManualCreation_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AutoCreateOnOrderCompleted, model.AutoCreateOnOrderCompleted_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.InvoiceNumberFormatMask, model.InvoiceNumberFormatMask_OverrideForStore, storeScope, false);
            // At a store scope with this override cleared, the computed candidate is not stored
            // for that store and the all-stores next number stays in effect.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.NextInvoiceNumber, model.NextInvoiceNumber_OverrideForStore, storeScope, false);

            // Supplier details are saved in the same order and pattern as above, each with its own
            // override flag.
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

            // Has to run after all the writes; because each save was told not to clear the cache,
            // skipping this could leave cached settings serving the old values.
            await _settingService.ClearCacheAsync();
        }
    }
}
