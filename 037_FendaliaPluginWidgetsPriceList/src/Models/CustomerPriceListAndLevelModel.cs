/*
 * View model for one customer, identified by CustomerId: the price lists already assigned to them
 * and a list of options to pick from. Both lists start empty, so a view can render them without
 * null checks.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.PriceList.Models
{
    public record CustomerPriceListAndLevelModel : BaseNopModel
    {
        public List<SelectListItem> AvailablePriceLists { get; set; } = new List<SelectListItem>();
        public List<Fendalia.Plugin.Widgets.PriceList.Models.PriceListConsumer.CustomerPriceListModel> AssignedPriceLists { get; set; } = new List<Fendalia.Plugin.Widgets.PriceList.Models.PriceListConsumer.CustomerPriceListModel>();
        public int CustomerId { get; set; }
    }
}
