/*
 * A paged list of a customer's price level rows that also carries a search model holding the
 * customer id.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelCustomer
{
    public record PriceLevelCustomerMappingPagedListModel : BasePagedListModel<PriceLevelCustomerMappingModel>
    {
        public PriceLevelCustomerMappingSearchModel PriceLevelCustomerMappingSearchModel { get; set; }

        /// <summary>
        /// The search model is created here, so a new instance never exposes it as null.
        /// </summary>
        public PriceLevelCustomerMappingPagedListModel()
        {
            PriceLevelCustomerMappingSearchModel = new PriceLevelCustomerMappingSearchModel();  
        }
    }
}
