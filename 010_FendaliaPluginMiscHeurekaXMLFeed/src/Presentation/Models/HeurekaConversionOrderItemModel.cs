/*
 * One ordered line for Heureka conversion tracking: product id and name, unit price including tax,
 * and quantity.
 */
namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;

public class HeurekaConversionOrderItemModel
{
    public int ProductId { get; set; }
    public string ProductName { get; set; } 
    public decimal UnitPriceInclTax { get; set; }
    public int Quantity { get; set; }
}
