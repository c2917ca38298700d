using Fendalia.Plugin.Widget.Invoice.Models.Enums;
using Nop.Core;

namespace Fendalia.Plugin.Widget.Invoice.Domain
{
    /// <summary>
    /// Represents an invoice entity that stores commercial document data for Czech accounting systems.
    /// Includes all information from compliant commercial documents according to Czech law (§ 435 Civil Code)
    /// and VAT legislation (§ 29 VAT Act).
    /// </summary>
    public class InvoiceEntity : BaseEntity
    {
        /// <summary>
        /// Store identifier (for multi-store scenarios)
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// Related order identifier
        /// </summary>
        public int OrderId { get; set; }

        /// <summary>
        /// Customer identifier
        /// </summary>
        public int CustomerId { get; set; }

        /// <summary>
        /// Identifier of the administrator who issued the invoice
        /// </summary>
        public int? IssuedByCustomerId { get; set; }

        /// <summary>
        /// Nickname of the administrator or his email (administrator who issued the invoice)
        /// </summary>
        public string? IssuedBy { get; set; }

        /// <summary>
        /// Language culture used for document generation (e.g., "cs-CZ")
        /// </summary>
        public string? LanguageCulture { get; set; }
        
        #region Document Identification (§ 28 VAT Act, § 435 Civil Code)
        /// <summary>
        /// Document series/season (číselná řada)
        /// </summary>
        public string? DocumentSeries { get; set; }

        /// <summary>
        /// Sequential document number (pořadové číslo)
        /// </summary>
        public int DocumentNumber { get; set; }

        /// <summary>
        /// Custom document number (if different from series + number)
        /// </summary>
        public string? CustomDocumentNumber { get; set; }
        #endregion

        #region Order and Payment References
        /// <summary>
        /// Display order number
        /// </summary>
        public string? OrderNumber { get; set; }

        /// <summary>
        /// Variable symbol (for bank payments)
        /// </summary>
        public string? VariableSymbol { get; set; }

        /// <summary>
        /// Constant symbol (KS)
        /// </summary>
        public string? ConstantSymbol { get; set; }

        /// <summary>
        /// Specific symbol (SS)
        /// </summary>
        public string? SpecificSymbol { get; set; }
        #endregion

        #region VAT and Compliance Data
        /// <summary>
        /// VAT country code considered as sale location (ISO 3166-1 alpha-2, e.g. "CZ")
        /// </summary>
        public string? VatCountryCode { get; set; }

        /// <summary>
        /// VAT regime used for this document (normal, reverse charge, OSS, exempt)
        /// </summary>
        public VatRegime VatRegimeId { get; set; }
        #endregion

        #region Document Dates
        /// <summary>
        /// Currency code (e.g., "CZK", "EUR")
        /// </summary>
        public string? CurrencyCode { get; set; }

        /// <summary>
        /// Rate to convert prices (usually 1.0 for same currency)
        /// </summary>
        public decimal CurrencyRate { get; set; }

        /// <summary>
        /// Issue date (datum vystavení)
        /// </summary>
        public DateTime IssueDateUtc { get; set; }

        /// <summary>
        /// Due date (splatnost)
        /// </summary>
        public DateTime? DueDateUtc { get; set; }

        /// <summary>
        /// Date of taxable supply / VAT effective date (DUZP)
        /// </summary>
        public DateTime? VatEffectiveDateUtc { get; set; }

        /// <summary>
        /// Delivery date (pokud se liší od DUZP)
        /// </summary>
        public DateTime? DeliveryDateUtc { get; set; }
        #endregion

        #region Supplier (Issuer) Details
        /// <summary>
        /// Supplier company name (obchodní firma)
        /// </summary>
        public string? SupplierCompany { get; set; }

        /// <summary>
        /// Supplier first name
        /// </summary>
        public string? SupplierFirstName { get; set; }

        /// <summary>
        /// Supplier last name
        /// </summary>
        public string? SupplierLastName { get; set; }

        /// <summary>
        /// Supplier identification number (IČO)
        /// </summary>
        public string? SupplierIco { get; set; }

        /// <summary>
        /// Supplier VAT number (DIČ)
        /// </summary>
        public string? SupplierVatNumber { get; set; }

        /// <summary>
        /// Supplier is VAT payer
        /// </summary>
        public bool SupplierIsVatPayer { get; set; }

        /// <summary>
        /// Supplier street address (immutable)
        /// </summary>
        public string? SupplierStreetAddress1 { get; set; }

        /// <summary>
        /// Supplier city (immutable)
        /// </summary>
        public string? SupplierCity { get; set; }

        /// <summary>
        /// Supplier ZIP/Postal code (immutable)
        /// </summary>
        public string? SupplierZipPostalCode { get; set; }

        /// <summary>
        /// Supplier country code (ISO 3166-1 alpha-2)
        /// </summary>
        public string? SupplierCountryCode { get; set; }

        /// <summary>
        /// Supplier email address
        /// </summary>
        public string? SupplierEmail { get; set; }

        /// <summary>
        /// Supplier phone number
        /// </summary>
        public string? SupplierPhoneNumber { get; set; }

        /// <summary>
        /// Supplier web address
        /// </summary>
        public string? SupplierWeb { get; set; }

        /// <summary>
        /// Supplier bank account number
        /// </summary>
        public string? SupplierBankAccount { get; set; }

        /// <summary>
        /// Supplier IBAN
        /// </summary>
        public string? SupplierIban { get; set; }

        /// <summary>
        /// Supplier SWIFT/BIC
        /// </summary>
        public string? SupplierSwift { get; set; }

        /// <summary>
        /// Supplier bank address
        /// </summary>
        public string? SupplierBankAddress { get; set; }
        #endregion

        #region Purchaser (Recipient) Details
        /// <summary>
        /// Purchaser company name
        /// </summary>
        public string? PurchaserCompany { get; set; }

        /// <summary>
        /// Purchaser first name
        /// </summary>
        public string? PurchaserFirstName { get; set; }

        /// <summary>
        /// Purchaser last name
        /// </summary>
        public string? PurchaserLastName { get; set; }

        /// <summary>
        /// Purchaser identification number (IČO)
        /// </summary>
        public string? PurchaserIco { get; set; }

        /// <summary>
        /// Purchaser VAT number (DIČ)
        /// </summary>
        public string? PurchaserVatNumber { get; set; }

        /// <summary>
        /// Purchaser email address
        /// </summary>
        public string? PurchaserEmail { get; set; }

        /// <summary>
        /// Purchaser phone number
        /// </summary>
        public string? PurchaserPhoneNumber { get; set; }

        /// <summary>
        /// Purchaser street address (immutable)
        /// </summary>
        public string? PurchaserStreetAddress1 { get; set; }

        /// <summary>
        /// Purchaser city (immutable)
        /// </summary>
        public string? PurchaserCity { get; set; }

        /// <summary>
        /// Purchaser ZIP/Postal code (immutable)
        /// </summary>
        public string? PurchaserZipPostalCode { get; set; }

        /// <summary>
        /// Purchaser country code (ISO 3166-1 alpha-2)
        /// </summary>
        public string? PurchaserCountryCode { get; set; }

        /// <summary>
        /// Purchaser state/province
        /// </summary>
        public string? PurchaserStateProvince { get; set; }
        #endregion

        #region Invoiced recipient
        /// <summary>
        /// Recipient company name
        /// </summary>
        public string? RecipientCompany { get; set; }

        /// <summary>
        /// Recipient first name
        /// </summary>
        public string? RecipientFirstName { get; set; }

        /// <summary>
        /// Recipient last name
        /// </summary>
        public string? RecipientLastName { get; set; }

        /// <summary>
        /// Recipient email address
        /// </summary>
        public string? RecipientEmail { get; set; }

        /// <summary>
        /// Recipient phone number
        /// </summary>
        public string? RecipientPhoneNumber { get; set; }

                /// <summary>
        /// Recipient street address (immutable)
        /// </summary>
        public string? RecipientStreetAddress1 { get; set; }

        /// <summary>
        /// Recipient city (immutable)
        /// </summary>
        public string? RecipientCity { get; set; }

        /// <summary>
        /// Recipient ZIP/Postal code (immutable)
        /// </summary>
        public string? RecipientZipPostalCode { get; set; }

        /// <summary>
        /// Recipient country code (ISO 3166-1 alpha-2)
        /// </summary>
        public string? RecipientCountryCode { get; set; }

        /// <summary>
        /// Recipient state/province
        /// </summary>
        public string? RecipientStateProvince { get; set; }
        #endregion

        #region Delivery and Payment
        /// <summary>
        /// Payment method used
        /// </summary>
        public string? PaymentMethod { get; set; }

        /// <summary>
        /// Shipping method used
        /// </summary>
        public string? ShippingMethod { get; set; }
        #endregion

        #region Totals (Snapshot)
        /// <summary>
        /// Whether shop prices include tax
        /// </summary>
        public bool PricesIncludeTax { get; set; }

        /// <summary>
        /// Total amount excluding VAT (celková částka bez DPH)
        /// </summary>
        public decimal TotalExcludingVat { get; set; }

        /// <summary>
        /// Total amount including VAT (celková částka s DPH)
        /// </summary>
        public decimal TotalIncludingVat { get; set; }

        /// <summary>
        /// Total tax amount (částka DPH)
        /// </summary>
        public decimal TaxTotal { get; set; }
        #endregion

        #region Payment Status
        /// <summary>
        /// Paid amount (částka zaplacena)
        /// </summary>
        public decimal PaidAmount { get; set; } = 0m;

        /// <summary>
        /// Paid date
        /// </summary>
        public DateTime? PaidDateUtc { get; set; }
        #endregion

        #region Status and Tracking
        /// <summary>
        /// Current status of the invoice
        /// </summary>
        public InvoiceDocumentStatus DocumentStatusId { get; set; }

        /// <summary>
        /// Date when invoice was sent
        /// </summary>
        public DateTime? SentDateUtc { get; set; }

        /// <summary>
        /// Date when invoice was downloaded
        /// </summary>
        public DateTime? DownloadedDateUtc { get; set; }
        #endregion

        #region Additional Information
        /// <summary>
        /// Description for displaying on PDF
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Internal note
        /// </summary>
        public string? Note { get; set; }

        /// <summary>
        /// Text in top corner on invoice
        /// </summary>
        public string? UpperText { get; set; }

        /// <summary>
        /// Text in bottom corner on invoice
        /// </summary>
        public string? BottomText { get; set; }
        #endregion

        #region Customer Unclaimed Identity
        /// <summary>
        /// Stable unique identifier for locating or retrieving an invoice PDF
        /// </summary>
        public Guid Uuid { get; set; } = Guid.NewGuid();
        #endregion

        /// <summary>
        /// Dokument položek faktury (z objednávky)
        /// </summary>
        public virtual ICollection<InvoiceItemEntity> Items { get; set; } = new List<InvoiceItemEntity>();

        /// <summary>
        /// Generated PDF invoice binary
        /// </summary>
        public byte[]? PdfBinary { get; set; }

        /// <summary>
        /// Generated PDF invoice file name
        /// </summary>
        public string? PdfFileName { get; set; }

        /// <summary>
        /// Generated PDF invoice content type
        /// </summary>
        public string? PdfContentType { get; set; }
    }
}
