/*
 * Search and paging criteria for the price levels mapped to one customer.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelCustomer
{
    public record PriceLevelCustomerMappingSearchModel : BaseSearchModel
    {
        public int CustomerId { get; set; }
    }
}
