/*
 * Top-level request body for the sync endpoint. It bundles price lists and price levels with their
 * prices and their customer and list mappings. The controller passes this whole object to both
 * processing services.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

public sealed class PriceListEnvelopeDTO
{
    public IEnumerable<PriceListDTO> PriceLists { get; set; }
    public IEnumerable<PriceLevelDTO> PriceLevels { get; set; }
    public IEnumerable<PriceListPriceDTO> PriceListPrices { get; set; }
    public IEnumerable<PriceListCustomerMappingDTO> PriceListCustomerMappings { get; set; }
    public IEnumerable<PriceLevelCustomerMappingDTO> PriceLevelCustomerMappings { get; set; }
    public IEnumerable<PriceLevelPricePriceListPriceMappingDTO> PriceLevelPrices { get; set; }
    public IEnumerable<PriceLevelPriceListMappingDTO> PriceLevelPriceListMappings { get; set; }

    /// <summary>
    /// Every collection starts empty, so a request that omits a section gives zero items, and the
    /// controller's Count() log calls don't meet null for it.
    /// </summary>
    public PriceListEnvelopeDTO()
    {
        PriceLists = new List<PriceListDTO>();
        PriceListPrices = new List<PriceListPriceDTO>();
        PriceListCustomerMappings = new List<PriceListCustomerMappingDTO>();
        PriceLevels = new List<PriceLevelDTO>();
        PriceLevelCustomerMappings = new List<PriceLevelCustomerMappingDTO>();
        PriceLevelPrices = new List<PriceLevelPricePriceListPriceMappingDTO>();
        PriceLevelPriceListMappings = new List<PriceLevelPriceListMappingDTO>();
    }
}
