/*
 * Links a price list to a price level, holding both ids and the level's code and name as strings.
 */
namespace Fendalia.Plugin.Widgets.PriceList.DTOs
{
    public sealed class PriceLevelPriceListMappingDTO
    {
        public string PriceListID { get; set; }

        public string PriceLevelID { get; set; }

        public string PriceLevelCode { get; set; }

        public string PriceLevelName { get; set; }
    }
}
