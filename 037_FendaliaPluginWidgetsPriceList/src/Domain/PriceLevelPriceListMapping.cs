/*
 * Entity linking a price level to a price list by integer ids, with an order value.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.PriceList.Domain
{
    public class PriceLevelPriceListMapping : BaseEntity
    {
        public int PriceLevelId { get; set; }
        public int PriceListId { get; set; }
        public int Order { get; set; }
    }
}
