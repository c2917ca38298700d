/*
 * Carries a price level's Guid id, name, code and one decimal price.
 */
using System;

namespace Fendalia.Plugin.Widgets.PriceList.DTOs
{
    public sealed class PriceLevelDTO
    {
        public Guid PriceLevelID { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public decimal Price { get; set; }
    }
}
