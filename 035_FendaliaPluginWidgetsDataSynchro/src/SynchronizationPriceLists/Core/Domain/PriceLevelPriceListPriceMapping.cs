/*
 * Stored level-specific price for one price-list price row, keyed by the level ID and the price
 * row ID.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;

public class PriceLevelPriceListPriceMapping : BaseEntity
{
    public int PriceLevelId { get; set; }
    public int PriceListPriceId { get; set; }

    public decimal Price { get; set; }
}
