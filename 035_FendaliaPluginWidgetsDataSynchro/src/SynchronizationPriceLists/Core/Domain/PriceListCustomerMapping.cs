/*
 * Stored link assigning a customer to a price list by integer IDs, with an order value.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;

public class PriceListCustomerMapping: BaseEntity
{
    public int PriceListId { get; set; }
    public int CustomerId { get; set; }
    public int Order { get; set; }
}
