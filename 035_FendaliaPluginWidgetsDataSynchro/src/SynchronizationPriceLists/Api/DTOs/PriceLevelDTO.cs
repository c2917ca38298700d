/*
 * Incoming price level: optional external ID and code, a required name, and one price.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

public sealed class PriceLevelDTO
{
    public string? PriceLevelID { get; set; }
    public string Name { get; set; } = null!;
    public string? Code { get; set; }
    public decimal Price { get; set; }
}
