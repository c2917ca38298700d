/*
 * Holds the per-store invoice configuration that is loaded and saved through ISettingService: a
 * master switch, the creation policy, numbering and supplier details.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure.Settings
{
    public class InvoiceSettings : ISettings
    {
        /// <summary>
        /// OrderCompletedConsumer does nothing unless this flag and AutoCreateOnOrderCompleted are
        /// both true.
        /// </summary>
        public bool Enabled { get; set; } = true;

        // Creation policy
        public bool AllowManualCreation { get; set; } = true;
        public bool AutoCreateOnOrderCompleted { get; set; } = true;

        // Numbering
        public string InvoiceNumberFormatMask { get; set; } = "{yyyy}{0:D4}";
        public int NextInvoiceNumber { get; set; } = 1;

        // Supplier defaults
        public string SupplierCompanyName { get; set; }
        public string SupplierFirstName { get; set; }
        public string SupplierLastName { get; set; }
        public string SupplierStreetAddress { get; set; }
        public string SupplierCity { get; set; }
        public string SupplierZipPostalCode { get; set; }
        /// <summary>
        /// An integer country id, while InvoiceEntity stores the supplier's country as a code
        /// string.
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
}
