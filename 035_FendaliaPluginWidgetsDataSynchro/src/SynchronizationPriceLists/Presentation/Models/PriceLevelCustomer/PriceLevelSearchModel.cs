/*
 * Search criteria for price levels: a customer id plus optional name and code filters, each
 * labelled through a nopCommerce locale resource key.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelCustomer;

public record PriceLevelSearchModel : BaseSearchModel
{
    public int CustomerId { get; set; }


    [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ProductName")]
    public string? SearchPriceLevelName { get; set; }


    [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.Code")]
    public string? SearchPriceLevelCode { get; set; }
}
