/*
 * Stored price of one product in one price list, with an optional external ID for that row.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;

public class PriceListPrice : BaseEntity
{
    public int PriceListId { get; set; }
    public int ProductId { get; set; }
    public decimal Price { get; set; }
    public string? PriceListPriceExternalID { get; set; } = null!;
}
