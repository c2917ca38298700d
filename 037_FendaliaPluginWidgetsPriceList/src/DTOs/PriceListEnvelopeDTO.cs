/*
 * Bundles price lists, price levels, prices and the mappings between levels, lists, prices and
 * customers into one object, so a whole set of price data moves as a single value. Prices appear
 * both flat here and nested inside each price list.
 */
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.PriceList.DTOs
{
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
        /// Every collection starts as an empty list, so a new instance enumerates any section it
        /// was not given as empty rather than null, unless a caller assigns null.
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
}
