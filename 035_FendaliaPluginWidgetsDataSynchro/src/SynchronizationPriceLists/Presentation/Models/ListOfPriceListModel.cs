/*
 * Pairs the price lists to display with an empty PriceListModel, NewPriceListMode, that an add
 * form can bind to; both start non-null.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models;

/// <inheritdoc />
public record ListOfPriceListModel : BaseNopModel
{
    public IList<PriceListModel> PriceLists { get; set; }

    public PriceListModel NewPriceListMode { get; set; }

    public ListOfPriceListModel()
    {
        PriceLists = new List<PriceListModel>();
        NewPriceListMode = new PriceListModel();
    }
}
