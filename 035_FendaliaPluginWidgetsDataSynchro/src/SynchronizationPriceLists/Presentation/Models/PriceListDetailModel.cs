/*
 * Describes one price list by its id, name and code, with its price entries and a blank
 * PriceListPriceModel for adding a new entry.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models;

/// <inheritdoc />
public record PriceListDetailModel : BaseNopModel
{
    public int PriceListId { get; set; }

    public string PriceListName { get; set; }

    public string PriceListCode { get; set; }

    public PriceListPriceModel NewPriceListPrice { get; set; }

    public List<PriceListPriceModel> PriceListPrices { get; set; }

    /// <summary>
    /// Only the collections are initialised here, so PriceListId stays 0 and the name and code stay
    /// null until they are assigned.
    /// </summary>
    public PriceListDetailModel()
    {
        PriceListPrices = new List<PriceListPriceModel>();
        NewPriceListPrice = new PriceListPriceModel();
    }
}
