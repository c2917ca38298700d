/*
 * Incoming link of a customer to a price list, carrying the list's ID and code plus an optional
 * order.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;

public sealed class PriceListCustomerMappingDTO
{
    public string? PriceListID { get; set; }
    public string? PriceListCode { get; set; }
    public string? CustomerID { get; set; }
    public int? Order { get; set; }
}
