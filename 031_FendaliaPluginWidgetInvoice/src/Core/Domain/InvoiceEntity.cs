/*
 * Defines the stored invoice record. It holds store, order and customer references, numbering and
 * payment symbols, and the VAT and currency context. It also holds the dates, the supplier,
 * purchaser and recipient name and address fields, the totals, a status, free text blocks and an
 * optional PDF with its file name and content type. Its lines are InvoiceItemEntity rows, which
 * point back through InvoiceId and are also reachable through Items. SchemaMigration creates its
 * table and DataObjectNameCompatibility gives that table a prefixed name. The record has no
 * behavior of its own, so every value is set by whoever builds the invoice.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Enums;
using Nop.Core;
using System;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widget.Invoice.Core.Domain
{
    public class InvoiceEntity : BaseEntity
    {
        public int StoreId { get; set; }
        /// <summary>
        /// OrderCompletedConsumer and InvoiceOrderController both look an invoice up by this order
        /// id, and each calls the create method only when that lookup returns null.
        /// </summary>
        public int OrderId { get; set; }
        public int CustomerId { get; set; }
        /// <summary>
        /// Nullable because OrderCompletedConsumer's automatic creation passes a null issuer id,
        /// together with the issuer name "System (auto)".
        /// </summary>
        public int? IssuedByCustomerId { get; set; }
        public string IssuedBy { get; set; }

        public string LanguageCulture { get; set; }

        // Numbering
        public string DocumentSeries { get; set; }
        public int DocumentNumber { get; set; }
        public string CustomDocumentNumber { get; set; }
        public string OrderNumber { get; set; }

        // Business identifiers
        public string VariableSymbol { get; set; }
        public string ConstantSymbol { get; set; }
        public string SpecificSymbol { get; set; }

        // VAT context
        public string VatCountryCode { get; set; }
        /// <summary>
        /// Typed as the VatRegime enum despite the Id suffix, with values from 0 (Domestic) to 4
        /// (OutsideEU).
        /// </summary>
        public VatRegime VatRegimeId { get; set; }

        // Currency
        public string CurrencyCode { get; set; }
        public decimal CurrencyRate { get; set; }

        // Dates
        public DateTime IssueDateUtc { get; set; }
        public DateTime? DueDateUtc { get; set; }
        public DateTime? VatEffectiveDateUtc { get; set; }
        public DateTime? DeliveryDateUtc { get; set; }

        // Supplier
        public bool SupplierIsVatPayer { get; set; }
        public string SupplierCompany { get; set; }
        public string SupplierFirstName { get; set; }
        public string SupplierLastName { get; set; }
        public string SupplierIco { get; set; }
        public string SupplierVatNumber { get; set; }
        public string SupplierStreetAddress1 { get; set; }
        public string SupplierCity { get; set; }
        public string SupplierZipPostalCode { get; set; }
        public string SupplierCountryCode { get; set; }
        public string SupplierEmail { get; set; }
        public string SupplierPhoneNumber { get; set; }
        public string SupplierWeb { get; set; }
        public string SupplierBankAccount { get; set; }
        public string SupplierIban { get; set; }
        public string SupplierSwift { get; set; }
        public string SupplierBankAddress { get; set; }

        // Purchaser
        public string PurchaserCompany { get; set; }
        public string PurchaserFirstName { get; set; }
        public string PurchaserLastName { get; set; }
        public string PurchaserIco { get; set; }
        public string PurchaserVatNumber { get; set; }
        public string PurchaserEmail { get; set; }
        public string PurchaserPhoneNumber { get; set; }
        public string PurchaserStreetAddress1 { get; set; }
        public string PurchaserCity { get; set; }
        public string PurchaserZipPostalCode { get; set; }
        public string PurchaserCountryCode { get; set; }
        public string PurchaserStateProvince { get; set; }

        // Recipient
        public string RecipientCompany { get; set; }
        public string RecipientFirstName { get; set; }
        public string RecipientLastName { get; set; }
        public string RecipientEmail { get; set; }
        public string RecipientPhoneNumber { get; set; }
        public string RecipientStreetAddress1 { get; set; }
        public string RecipientCity { get; set; }
        public string RecipientZipPostalCode { get; set; }
        public string RecipientCountryCode { get; set; }
        public string RecipientStateProvince { get; set; }

        // Payment/shipping
        public string PaymentMethod { get; set; }
        public string ShippingMethod { get; set; }

        // Totals
        public bool PricesIncludeTax { get; set; }
        public decimal TotalExcludingVat { get; set; }
        public decimal TotalIncludingVat { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal PaidAmount { get; set; }
        public DateTime? PaidDateUtc { get; set; }

        // Status & delivery
        public InvoiceDocumentStatus DocumentStatusId { get; set; }
        public DateTime? SentDateUtc { get; set; }
        public DateTime? DownloadedDateUtc { get; set; }

        // Text blocks
        public string Description { get; set; }
        public string Note { get; set; }
        public string UpperText { get; set; }
        public string BottomText { get; set; }

        // Artifacts & identification
        public System.Guid Uuid { get; set; } = System.Guid.NewGuid();
        public byte[] PdfBinary { get; set; }
        public string PdfFileName { get; set; }
        public string PdfContentType { get; set; }

        /// <summary>
        /// Starts as an empty list, so code that adds lines to a new invoice need not create the
        /// collection first.
        /// </summary>
        public virtual ICollection<InvoiceItemEntity> Items { get; set; } = new List<InvoiceItemEntity>();
    }
}
