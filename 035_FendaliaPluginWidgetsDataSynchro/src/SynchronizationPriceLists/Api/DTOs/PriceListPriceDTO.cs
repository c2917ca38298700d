/*
 * Incoming product price within a price list; the product is given by ID and part number, and the
 * list by ID and code.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

public sealed class PriceListPriceDTO
{
    public string? PriceListPriceID { get; set; }
    public string? PriceListID { get; set; }
    public string? ProductID { get; set; }
    public string PartNumber { get; set; } = null!;
    public string PriceListCode { get; set; } = null!;
    public decimal Price { get; set; }
}
