/*
 * One row of a customer's price level list: the level's id, name, code, price and the mapping's
 * order.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelCustomer
{
    public record PriceLevelCustomerMappingModel : BaseNopModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public decimal Price { get; set; }

        public int Order { get; set; }
    }
}
