/*
 * View models for paging through one price list's product prices: a row per product price, a paged
 * list of rows that carries its search filter, and that filter, which holds the price list's
 * identity, a product-name term and a nested price-level search.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models;

public partial record PriceListPriceModel : BaseNopModel
{
    public int Id { get; set; }
    public int PriceListId { get; set; }
    public string ProductId { get; set; }
    public string ProductName { get; set; }
    public decimal Price { get; set; }
}

public partial record PriceOfPriceListListModel : BasePagedListModel<PriceListPriceModel>
{
    public PriceOfPriceListListModel()
    {
        // Created here so a new list never carries a null filter.
        PriceSearchModel = new PriceSearchModel();
    }

    public PriceSearchModel PriceSearchModel { get; set; }
}

public partial record PriceSearchModel : BaseSearchModel
{
    public PriceSearchModel()
    {
        // Created up front so the nested search is never null.
        PriceListPriceLevelSearchModel = new PriceLevelPriceList.PriceLevelPriceListSearchModel();
    }

    public int PriceListId { get; set; }
    public string PriceListName { get; set; }
    public string PriceListCode { get; set; }
    [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ProductName")]
    public string SearchProductName { get; set; }

    public PriceLevelPriceList.PriceLevelPriceListSearchModel PriceListPriceLevelSearchModel { get; set; }
}
