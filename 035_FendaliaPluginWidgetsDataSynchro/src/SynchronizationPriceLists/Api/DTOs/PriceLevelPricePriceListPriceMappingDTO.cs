/*
 * Incoming level-specific price for one price-list price row, keyed by both IDs.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

public sealed class PriceLevelPricePriceListPriceMappingDTO
{
    public string? PriceListPriceID { get; set; }
    public string? PriceLevelID { get; set; }
    public decimal Price { get; set; }
}
