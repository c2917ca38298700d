/*
 * A paged list of price level rows paired with the customer mapping search model.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelCustomer
{
    public record PriceLevelPagedListModel : BasePagedListModel<PriceLevelModel>
    {
        public PriceLevelCustomerMappingSearchModel PriceLevelCustomerMappingSearchModel { get; set; }

        /// <summary>
        /// The search model is created up front, so it is not null on a new instance.
        /// </summary>
        public PriceLevelPagedListModel()
        {
            PriceLevelCustomerMappingSearchModel = new PriceLevelCustomerMappingSearchModel();
        }
    }
}
