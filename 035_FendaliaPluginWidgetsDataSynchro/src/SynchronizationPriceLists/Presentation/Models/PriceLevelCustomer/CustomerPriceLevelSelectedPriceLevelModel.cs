/*
 * Holds one customer id together with the ids of the price levels selected for that customer.
 */
using System.Collections.Generic;
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelCustomer;

public record CustomerPriceLevelSelectedPriceLevelModel : BaseNopModel
{
    public CustomerPriceLevelSelectedPriceLevelModel()
    {
        // The list starts empty rather than null, so code that reads or adds ids never meets a
        // null collection.
        SelectedPriceLevelIds = new List<int>();
    }

    public int CustomerId { get; set; }

    public IList<int> SelectedPriceLevelIds { get; set; }
}
