/*
 * A page of PriceLevelModel rows that also carries a PriceLevelCustomerMappingSearchModel, so the
 * customer id behind the search travels with the results.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelCustomer;

public record PriceLevelPagedListModel : BasePagedListModel<PriceLevelModel>
{
    public PriceLevelPagedListModel()
    {
        // Set here so the nested search model is never null on a fresh instance.
        PriceLevelCustomerMappingSearchModel = new PriceLevelCustomerMappingSearchModel();
    }

    public PriceLevelCustomerMappingSearchModel PriceLevelCustomerMappingSearchModel { get; set; }
}
