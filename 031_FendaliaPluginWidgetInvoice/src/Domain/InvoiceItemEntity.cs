using Nop.Core;

namespace Fendalia.Plugin.Widget.Invoice.Domain;

/// <summary>
/// Represents a single invoice item with snapshot of product data at the time of fulfillment.
/// </summary>
public class InvoiceItemEntity : BaseEntity
{
    /// <summary>
    /// Foreign key to parent invoice
    /// </summary>
    public int InvoiceId { get; set; }

    #region Product Information

    /// <summary>
    /// Order item reference (optional, for traceability)
    /// </summary>
    public int? OrderItemId { get; set; }

    /// <summary>
    /// Product reference (optional, may not exist if deleted)
    /// </summary>
    public int? ProductId { get; set; }

    /// <summary>
    /// SKU at the time of invoice creation
    /// </summary>
    public string? Sku { get; set; }

    /// <summary>
    /// Product name at the time of invoice creation
    /// </summary>
    public string? ProductName { get; set; }

    /// <summary>
    /// Additional attribute information (pipe-delimited string)
    /// </summary>
    public string? AttributeInfo { get; set; }

    #endregion

    #region Quantity

    /// <summary>
    /// Unit of measurement (e.g., "ks", "m", "kg")
    /// </summary>
    public string? Unit { get; set; }

    /// <summary>
    /// Quantity
    /// </summary>
    public decimal Quantity { get; set; }

    /// <summary>
    /// Specifies whether an item is absolutely exempt from VAT.
    /// Cesty DPH se projevují automaticky výpočtem, zde je tento flag potřeba.
    /// </summary>
    public bool IsVatExempt { get; set; }

    #endregion

    #region Pricing (historical snapshot)

    /// <summary>
    /// Unit price excluding VAT
    /// </summary>
    public decimal UnitPriceExclVat { get; set; }

    /// <summary>
    /// Unit price including VAT
    /// </summary>
    public decimal UnitPriceInclVat { get; set; }

    /// <summary>
    /// Price before discount - excluding VAT
    /// </summary>
    public decimal PriceExclVat { get; set; }

    /// <summary>
    /// Price before discount - including VAT
    /// </summary>
    public decimal PriceInclVat { get; set; }

    /// <summary>
    /// Total discount excluding VAT
    /// </summary>
    public decimal DiscountExclVat { get; set; }

    /// <summary>
    /// Total price discount including VAT
    /// </summary>
    public decimal DiscountInclVat { get; set; }

    #endregion

    #region Tax (VAT/DPH) - CZECHOSLOVAK COMPLIANCE

    /// <summary>
    /// VAT rate percentage (e.g., 21 for 21%)
    /// </summary>
    public decimal TaxRatePercent { get; set; }

    /// <summary>
    /// Total VAT amount for this line
    /// </summary>
    public decimal TaxAmount { get; set; }

    #endregion

    #region System Fields

    /// <summary>
    /// User-defined display order for sorting items
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Custom note for this invoice item
    /// </summary>
    public string? Note { get; set; }

    #endregion

    /// <summary>
    /// Persistent random unique identifier, which can be used for reference.
    /// </summary>
    public Guid Uuid { get; set; } = Guid.NewGuid();
}
