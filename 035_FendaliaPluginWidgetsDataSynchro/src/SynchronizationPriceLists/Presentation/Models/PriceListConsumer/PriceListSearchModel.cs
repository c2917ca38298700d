/*
 * Search model that carries a customer ID and optional name and code filters, plus the paging
 * fields of BaseSearchModel. The name filter takes its label from a ProductName resource key.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceListConsumer;

public record PriceListSearchModel : BaseSearchModel
{
    public int CustomerId { get; set; }

    [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ProductName")]
    public string? SearchPriceListName { get; set; }

    [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.Code")]
    public string? SearchPriceListCode { get; set; }
}
