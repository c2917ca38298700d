/*
 * Entity linking a price level to a customer by integer ids, with an order value.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.PriceList.Domain
{
    public class PriceLevelCustomerMapping : BaseEntity
    {
        public int PriceLevelId { get; set; }
        public int CustomerId { get; set; }
        public int Order { get; set; }
    }
}
