/*
 * Stored link between a price level and a price list by integer IDs, with an order value.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;

public class PriceLevelPriceListMapping : BaseEntity
{
    public int PriceLevelId { get; set; }
    public int PriceListId { get; set; }
    public int Order { get; set; }
}
