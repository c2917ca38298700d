/*
 * Holds a small set of product fields: id, delivery date id, product type, SKU and GTIN. It is a
 * plain data holder with no behaviour.
 */
using Nop.Core.Domain.Catalog;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Presentation.Models;

public class ProductFeedItem
{
    #region Properties

    public int Id { get; set; }
    public int DeliveryDateId { get; set; }
    public ProductType ProductType { get; set; }
    public string Sku { get; set; }
    public string Gtin { get; set; }
    #endregion
}
