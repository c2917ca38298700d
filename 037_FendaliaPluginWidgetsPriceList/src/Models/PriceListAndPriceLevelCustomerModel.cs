/*
 * Groups the two search models a customer page needs, one for price-list mappings and one for
 * price-level mappings, both tied to a single CustomerId.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.PriceList.Models
{
    public record PriceListAndPriceLevelCustomerModel : BaseNopModel
    {
        public Fendalia.Plugin.Widgets.PriceList.Models.PriceListConsumer.PriceListCustomerMappingSearchModel PriceListCustomerMappingSearchModel { get; set; }
        public Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelCustomer.PriceLevelCustomerMappingSearchModel PriceLevelCustomerMappingSearchModel { get; set; }
        public int CustomerId { get; set; }
        /// <summary>
        /// Creates both search models at once, so views and model binding can read their members
        /// without null checks. CustomerId stays 0 until it is set.
        /// </summary>
        public PriceListAndPriceLevelCustomerModel()
        {
            PriceListCustomerMappingSearchModel = new Fendalia.Plugin.Widgets.PriceList.Models.PriceListConsumer.PriceListCustomerMappingSearchModel();
            PriceLevelCustomerMappingSearchModel = new Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelCustomer.PriceLevelCustomerMappingSearchModel();
        }


    }
}
