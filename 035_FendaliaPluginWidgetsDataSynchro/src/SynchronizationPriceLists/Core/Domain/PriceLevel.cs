/*
 * Stored price level entity: a required name and code, a single price, and an optional external
 * ID.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;

public class PriceLevel : BaseEntity
{
    public string PriceLevelName { get; set; } = null!;
    public string PriceLevelCode { get; set; } = null!;
    public decimal PriceLevelPrice { get; set; }
    public string? PriceLevelExternalId { get; set; }
}
