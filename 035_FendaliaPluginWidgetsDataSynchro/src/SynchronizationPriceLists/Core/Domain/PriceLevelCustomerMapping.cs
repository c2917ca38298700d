/*
 * Stored link assigning a customer to a price level by integer IDs, with an order value.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;

public class PriceLevelCustomerMapping : BaseEntity
{
    public int PriceLevelId { get; set; }
    public int CustomerId { get; set; }
    public int Order { get; set; }
}
