using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelPriceList;

/// <summary>
/// One price level of a price list: in the list's level grid (Code, Name, Order) or in the price
/// popup (Price, PriceLevelId; Id 0 when the level has no price yet).
/// </summary>
public record PriceLevelPriceListDetailModel : BaseNopModel
{
    public int Id { get; set; }
    public int PriceLevelId { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    public int Order { get; set; }
    public decimal? Price { get; set; }
}

public record PriceLevelPriceListPagedListModel : BasePagedListModel<PriceLevelPriceListDetailModel>
{
}

public record PriceLevelPriceListSearchModel : BaseSearchModel
{
    public int PriceListId { get; set; }

    [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ProductName")]
    public string? SearchPriceLevelName { get; set; }

    [NopResourceDisplayName("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.Code")]
    public string? SearchPriceLevelCode { get; set; }
}

public record SelectedPriceLevelPriceListModel : BaseNopModel
{
    public int PriceListId { get; set; }

    public IList<int> SelectedPriceLevelIds { get; set; } = new List<int>();
}

/// <summary>
/// The base price of one product in a price list with its price for each price level.
/// </summary>
public record PriceListPricePriceLevelPriceEditModel : BaseNopModel
{
    public int Id { get; set; }
    public int PriceListId { get; set; }
    public string? Name { get; set; }
    public decimal? Price { get; set; }

    public IList<PriceLevelPriceListDetailModel> PriceLevelPrices { get; set; } = new List<PriceLevelPriceListDetailModel>();
}
