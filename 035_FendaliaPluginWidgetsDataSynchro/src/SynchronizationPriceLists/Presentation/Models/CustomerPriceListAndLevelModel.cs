/*
 * Carries, for one customer identified by CustomerId, the price lists offered as dropdown options
 * alongside those already assigned as CustomerPriceListModel entries.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceListConsumer;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models;

/// <inheritdoc />
public record CustomerPriceListAndLevelModel : BaseNopModel
{
    public List<SelectListItem> AvailablePriceLists { get; set; }

    public List<CustomerPriceListModel> AssignedPriceLists { get; set; }

    public int CustomerId { get; set; }

    /// <summary>
    /// Both lists start empty rather than null, so a view can enumerate them before anything is
    /// added.
    /// </summary>
    public CustomerPriceListAndLevelModel()
    {
        AvailablePriceLists = new List<SelectListItem>();
        AssignedPriceLists = new List<CustomerPriceListModel>();
    }
}
