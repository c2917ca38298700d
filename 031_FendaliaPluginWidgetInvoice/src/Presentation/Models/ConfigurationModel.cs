/*
 * Holds the invoice widget's admin configuration form: the on/off switches, the invoice numbering
 * settings and the supplier's identity, address, tax and contact details. Nearly every editable
 * value is paired with a bool named after it with the _OverrideForStore suffix, which records
 * whether that value applies to the store in ActiveStoreScopeConfiguration rather than to all
 * stores. The NopResourceDisplayName attributes take each field's label from a localized resource
 * key rather than from the property name.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widget.Invoice.Presentation.Models;

/// <summary>
/// As a record deriving from BaseNopModel, two instances with the same property values compare
/// equal.
/// </summary>
public record ConfigurationModel : BaseNopModel
{

    /// <summary>
    /// Selects which store's values the form shows; the override flags below only matter once a
    /// single store is chosen rather than the shared scope.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.Enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Each _OverrideForStore flag covers only its own property, so a store can override Enabled
    /// while inheriting every other value.
    /// </summary>
    public bool Enabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.AllowManualCreation")]
    public bool AllowManualCreation { get; set; }

    public bool AllowManualCreation_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.AutoCreateOnOrderCompleted")]
    public bool AutoCreateOnOrderCompleted { get; set; }

    public bool AutoCreateOnOrderCompleted_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.InvoiceNumberFormatMask")]
    public string InvoiceNumberFormatMask { get; set; } = string.Empty;

    public bool InvoiceNumberFormatMask_OverrideForStore { get; set; }

    /// <summary>
    /// An int, so the counter it holds cannot go past int.MaxValue.
    /// </summary>
    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.NextInvoiceNumber")]
    public int NextInvoiceNumber { get; set; }

    public bool NextInvoiceNumber_OverrideForStore { get; set; }

    /// <summary>
    /// Unlike the settings around it, this has no override flag, so it has no per-store value of
    /// its own.
    /// </summary>
    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.NextInvoicePreview")]
    public string NextInvoicePreview { get; set; } = string.Empty;

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierCompanyName")]
    public string SupplierCompanyName { get; set; } = string.Empty;

    public bool SupplierCompanyName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierFirstName")]
    public string SupplierFirstName { get; set; } = string.Empty;

    public bool SupplierFirstName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierLastName")]
    public string SupplierLastName { get; set; } = string.Empty;

    public bool SupplierLastName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierStreetAddress")]
    public string SupplierStreetAddress { get; set; } = string.Empty;

    public bool SupplierStreetAddress_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierCity")]
    public string SupplierCity { get; set; } = string.Empty;

    public bool SupplierCity_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierZipPostalCode")]
    public string SupplierZipPostalCode { get; set; } = string.Empty;

    public bool SupplierZipPostalCode_OverrideForStore { get; set; }

    /// <summary>
    /// Holds the Value of the entry chosen from AvailableCountries.
    /// </summary>
    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierCountryId")]
    public int SupplierCountryId { get; set; }

    public bool SupplierCountryId_OverrideForStore { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null, so a view can loop over it even before any
    /// countries are added.
    /// </summary>
    public IList<SelectListItem> AvailableCountries { get; set; } = [];

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierTaxId")]
    public string SupplierTaxId { get; set; } = string.Empty;

    public bool SupplierTaxId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierVatId")]
    public string SupplierVatId { get; set; } = string.Empty;

    public bool SupplierVatId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierIsVatPayer")]
    public bool SupplierIsVatPayer { get; set; }

    public bool SupplierIsVatPayer_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierBankAccount")]
    public string SupplierBankAccount { get; set; } = string.Empty;

    public bool SupplierBankAccount_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierEmail")]
    public string SupplierEmail { get; set; } = string.Empty;

    public bool SupplierEmail_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierPhone")]
    public string SupplierPhone { get; set; } = string.Empty;

    public bool SupplierPhone_OverrideForStore { get; set; }

    /// <summary>
    /// As with the other supplier strings, this starts empty rather than null.
    /// </summary>
    [NopResourceDisplayName("Plugins.Widget.Invoice.Fields.SupplierWeb")]
    public string SupplierWeb { get; set; } = string.Empty;

    public bool SupplierWeb_OverrideForStore { get; set; }
}
