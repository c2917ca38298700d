/*
 * Flat product record carrying the id, delivery date id, product type, SKU and GTIN.
 */
using Nop.Core.Domain.Catalog;

namespace Fendalia.Plugin.Misc.XMLFeeds.Models;

public class ProductFeedItem
{
    public int Id { get; set; }
    public int DeliveryDateId { get; set; }
    public ProductType ProductType { get; set; }
    public string Sku { get; set; }
    public string Gtin { get; set; }
}
