/*
 * Search criteria for price level customer mappings, narrowed to one customer by CustomerId on top
 * of the inherited paging fields.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelCustomer;

public record PriceLevelCustomerMappingSearchModel : BaseSearchModel
{
    public int CustomerId { get; set; }
}
