/*
 * Incoming link between a price list and a price level, where the level is given by ID, code and
 * name.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

public sealed class PriceLevelPriceListMappingDTO
{
    public string? PriceListID { get; set; }
    public string? PriceLevelID { get; set; }
    public string? PriceLevelCode { get; set; }
    public string? PriceLevelName { get; set; }
}
