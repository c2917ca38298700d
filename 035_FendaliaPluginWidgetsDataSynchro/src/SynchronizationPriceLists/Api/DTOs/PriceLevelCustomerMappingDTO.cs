/*
 * Incoming link of a customer to a price level, carrying the level's ID and code and an optional
 * order.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

public sealed class PriceLevelCustomerMappingDTO
{
    public string? PriceLevelID { get; set; }
    public string? PriceLevelCode { get; set; }
    public string? CustomerID { get; set; }
    public int? Order { get; set; }
}
