/*
 * Entity storing the decimal price one price level gets on one price list price row.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.PriceList.Domain
{
    public class PriceLevelPriceListPriceMapping : BaseEntity
    {
        public int PriceLevelId { get; set; }
        public int PriceListPriceId { get; set; }
        public decimal Price { get; set; }
    }
}
