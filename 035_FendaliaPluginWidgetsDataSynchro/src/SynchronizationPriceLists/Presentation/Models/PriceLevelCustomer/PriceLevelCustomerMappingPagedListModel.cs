/*
 * A page of price level customer mapping rows, built on the nopCommerce paged list base, that also
 * carries the mapping search criteria, including the customer id, alongside those rows.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Primitives;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelCustomer;

public record PriceLevelCustomerMappingPagedListModel : BasePagedListModel<PriceLevelCustomerMappingModel>
{
    public PriceLevelCustomerMappingPagedListModel()
    {
        // Creating the search model up front keeps it non-null on a new instance, so its
        // CustomerId can be read or set directly.
        PriceLevelCustomerMappingSearchModel = new PriceLevelCustomerMappingSearchModel();
    }

    public PriceLevelCustomerMappingSearchModel PriceLevelCustomerMappingSearchModel { get; set; }
}
