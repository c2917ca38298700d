/*
 * Sets a decimal price for one price level on one price list price row.
 */
using System;

namespace Fendalia.Plugin.Widgets.PriceList.DTOs
{
    public sealed class PriceLevelPricePriceListPriceMappingDTO
    {
        public Guid PriceListPriceID { get; set; }

        public Guid PriceLevelID { get; set; }

        public decimal Price { get; set; }
    }
}
