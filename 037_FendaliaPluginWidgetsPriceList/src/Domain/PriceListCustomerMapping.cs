/*
 * Entity linking a price list to a customer by integer ids, with an order value.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.PriceList.Domain
{
    public class PriceListCustomerMapping : BaseEntity
    {
        public int PriceListId { get; set; }
        public int CustomerId { get; set; }
        public int Order { get; set; }
    }
}
