/*
 * Search and paging criteria for price levels: a customer id plus name and code filters, each
 * labelled through a localized resource key.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelCustomer
{
    public record PriceLevelSearchModel : BaseSearchModel
    {
        public int CustomerId { get; set; }
        [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.PriceList.ProductName")]
        public string SearchPriceLevelName { get; set; }
        [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.PriceList.Code")]
        public string SearchPriceLevelCode { get; set; }
    }
}
