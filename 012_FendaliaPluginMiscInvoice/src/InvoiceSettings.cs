/*
 * Holds the stored invoice configuration: the supplier's identity, tax and contact details, plus
 * switches and numbering that control how invoices are created, each with a default for new
 * installs.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.Invoice
{
    public class InvoiceSettings : ISettings
    {
        public bool Enabled { get; set; } = true;

        // Supplier
        public string SupplierCompanyName { get; set; }
        public string SupplierFirstName { get; set; }
        public string SupplierLastName { get; set; }
        public string SupplierStreetAddress { get; set; }
        public string SupplierCity { get; set; }
        public string SupplierZipPostalCode { get; set; }
        public int SupplierCountryId { get; set; }
        public string SupplierTaxId { get; set; }
        public string SupplierVatId { get; set; }
        public bool SupplierIsVatPayer { get; set; }
        public string SupplierBankAccount { get; set; }
        public string SupplierEmail { get; set; }
        public string SupplierPhone { get; set; }
        public string SupplierWeb { get; set; }

        // Invoice generation
        public bool AllowManualCreation { get; set; } = true;
        public bool AutoCreateOnOrderCompleted { get; set; } = true;
        /// <summary>
        /// The {0:D4} part uses .NET composite formatting, in which the number 7 would render as
        /// 0007.
        /// </summary>
        public string InvoiceNumberFormatMask { get; set; } = "{yyyy}{0:D4}";
        /// <summary>
        /// Starts at 1, and because uninstall deletes these settings, a later reinstall starts
        /// again from 1.
        /// </summary>
        public int NextInvoiceNumber { get; set; } = 1;
    }
}
