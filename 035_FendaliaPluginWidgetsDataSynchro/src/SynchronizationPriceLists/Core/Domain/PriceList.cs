/*
 * Stored price list entity with a required name and code and an optional external ID.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;

public class PriceList : BaseEntity
{
    public string PriceListName { get; set; } = null!;
    public string PriceListCode { get; set; } = null!;
    public string? PriceListExternalId { get; set; }
}
