/*
 * Pairs a warehouse id with its display name, which defaults to an empty string instead of null.
 */
namespace Fendalia.Plugin.Shipping.DPD.Presentation.Models;

public class DPDWarehouseAddressItemModel
{
    public int WarehouseId { get; set; }
    public string WarehouseName { get; set; } = string.Empty;
}
