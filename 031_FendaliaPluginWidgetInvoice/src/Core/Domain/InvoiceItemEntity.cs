/*
 * Stores one invoice line: the owning invoice's id, optional links to an order item and a product,
 * and descriptive text. It also holds the quantity, unit and line prices with and without VAT, the
 * discount, the tax rate and amount, and a display position.
 */
using Nop.Core;
using System;

namespace Fendalia.Plugin.Widget.Invoice.Core.Domain
{
    public class InvoiceItemEntity : BaseEntity
    {
        public int InvoiceId { get; set; }

        // Optional link to order item
        public int? OrderItemId { get; set; }
        public int? ProductId { get; set; }
        public string Sku { get; set; }
        public string ProductName { get; set; }
        public string AttributeInfo { get; set; }
        public string Unit { get; set; }

        // Quantities and prices
        public decimal Quantity { get; set; }
        public bool IsVatExempt { get; set; }
        public decimal UnitPriceExclVat { get; set; }
        public decimal UnitPriceInclVat { get; set; }
        public decimal PriceExclVat { get; set; }
        public decimal PriceInclVat { get; set; }
        public decimal DiscountExclVat { get; set; }
        public decimal DiscountInclVat { get; set; }
        public decimal TaxRatePercent { get; set; }
        public decimal TaxAmount { get; set; }

        public int DisplayOrder { get; set; }
        /// <summary>
        /// Assigned a new GUID at construction, as on InvoiceEntity.
        /// </summary>
        public System.Guid Uuid { get; set; } = System.Guid.NewGuid();
        public string Note { get; set; }
    }
}
