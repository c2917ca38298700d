/*
 * Incoming price list with nested prices; the constructor sets an empty list, so a payload that
 * omits prices yields an enumerable rather than null.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

public sealed class PriceListDTO
{
    public string? PriceListId { get; set; }
    public string Name { get; set; } = null!;
    public string? Code { get; set; }
    public IEnumerable<PriceListPriceDTO> PriceListPrices { get; set; }

    public PriceListDTO()
    {
        PriceListPrices = new List<PriceListPriceDTO>();
    }
}
