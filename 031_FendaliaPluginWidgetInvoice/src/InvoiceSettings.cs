/*
 * Holds the invoice plugin's settings, stored through nopCommerce's setting service: feature
 * switches, invoice numbering and the supplier details.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Widget.Invoice;

public class InvoiceSettings : ISettings
{
    public bool Enabled { get; set; } = true;
    public bool AllowManualCreation { get; set; } = true;
    public bool AutoCreateOnOrderCompleted { get; set; } = true;
    /// <summary>
    /// {0:D4} zero-pads the number to four digits, so number 1 formats as 0001.
    /// </summary>
    public string InvoiceNumberFormatMask { get; set; } = "{yyyy}{0:D4}";
    /// <summary>
    /// Counter that starts at 1 and is kept with the other stored settings.
    /// </summary>
    public int NextInvoiceNumber { get; set; } = 1;

    public string SupplierCompanyName { get; set; }
    public string SupplierFirstName { get; set; }
    public string SupplierLastName { get; set; }
    public string SupplierStreetAddress { get; set; }
    public string SupplierCity { get; set; }
    public string SupplierZipPostalCode { get; set; }
    /// <summary>
    /// Defaults to 0 when unset.
    /// </summary>
    public int SupplierCountryId { get; set; }
    public string SupplierTaxId { get; set; }
    public string SupplierVatId { get; set; }
    public bool SupplierIsVatPayer { get; set; }
    public string SupplierBankAccount { get; set; }
    public string SupplierEmail { get; set; }
    public string SupplierPhone { get; set; }
    public string SupplierWeb { get; set; }
}
