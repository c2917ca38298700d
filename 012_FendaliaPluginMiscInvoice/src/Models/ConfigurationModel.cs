/*
 * Holds the invoice plugin's settings as a nopCommerce form model: switches for invoice creation,
 * invoice numbering, and the supplier's identity, address, tax, bank and contact details. Each
 * editable setting except NextInvoicePreview is paired with a boolean carrying the
 * _OverrideForStore suffix. ActiveStoreScopeConfiguration records which store the values are
 * scoped to. Apart from the constructor, which gives AvailableCountries an empty list, the record
 * holds no logic.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.Invoice.Models;

/// <summary>
/// Represents a configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Ctor

    /// <summary>
    /// Starts AvailableCountries as an empty list, so a model built without filling in the country
    /// options can still be enumerated instead of yielding null.
    /// </summary>
    public ConfigurationModel()
    {
        AvailableCountries = new List<SelectListItem>();
    }

    #endregion

    /// <summary>
    /// Store id that the form values belong to. Under nopCommerce's multi-store settings pattern, 0
    /// means the settings shared by all stores, and the _OverrideForStore flags only matter for a
    /// non-zero scope.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.Enabled")]
    public bool Enabled { get; set; }
    /// <summary>
    /// This pairing repeats below. The flag marks whether the value is set for the scoped store
    /// rather than inherited from the shared settings.
    /// </summary>
    public bool Enabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.AllowManualCreation")]
    public bool AllowManualCreation { get; set; }
    public bool AllowManualCreation_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.AutoCreateOnOrderCompleted")]
    public bool AutoCreateOnOrderCompleted { get; set; }
    public bool AutoCreateOnOrderCompleted_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.InvoiceNumberFormatMask")]
    public string? InvoiceNumberFormatMask { get; set; }
    public bool InvoiceNumberFormatMask_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.NextInvoiceNumber")]
    public int NextInvoiceNumber { get; set; }
    public bool NextInvoiceNumber_OverrideForStore { get; set; }

    /// <summary>
    /// Unlike the fields around it, this one has no override flag, so it is not kept as a per-store
    /// setting of its own.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.NextInvoicePreview")]
    public string? NextInvoicePreview { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierCompanyName")]
    public string? SupplierCompanyName { get; set; }
    public bool SupplierCompanyName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierFirstName")]
    public string? SupplierFirstName { get; set; }
    public bool SupplierFirstName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierLastName")]
    public string? SupplierLastName { get; set; }
    public bool SupplierLastName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierStreetAddress")]
    public string? SupplierStreetAddress { get; set; }
    public bool SupplierStreetAddress_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierCity")]
    public string? SupplierCity { get; set; }
    public bool SupplierCity_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierZipPostalCode")]
    public string? SupplierZipPostalCode { get; set; }
    public bool SupplierZipPostalCode_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierCountryId")]
    public int SupplierCountryId { get; set; }
    public bool SupplierCountryId_OverrideForStore { get; set; }
    /// <summary>
    /// SelectListItem options from which SupplierCountryId can be picked. It has neither a display
    /// name attribute nor an override flag.
    /// </summary>
    public IList<SelectListItem> AvailableCountries { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierTaxId")]
    public string? SupplierTaxId { get; set; }
    public bool SupplierTaxId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierVatId")]
    public string? SupplierVatId { get; set; }
    public bool SupplierVatId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierIsVatPayer")]
    public bool SupplierIsVatPayer { get; set; }
    public bool SupplierIsVatPayer_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierBankAccount")]
    public string? SupplierBankAccount { get; set; }
    public bool SupplierBankAccount_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierEmail")]
    public string? SupplierEmail { get; set; }
    public bool SupplierEmail_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierPhone")]
    public string? SupplierPhone { get; set; }
    public bool SupplierPhone_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.Invoice.Fields.SupplierWeb")]
    public string? SupplierWeb { get; set; }
    public bool SupplierWeb_OverrideForStore { get; set; }
}
