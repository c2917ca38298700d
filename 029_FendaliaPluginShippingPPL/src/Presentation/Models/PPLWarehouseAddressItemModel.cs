/*
 * Carries one warehouse for a selection list: its id and display name.
 */
namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;

public class PPLWarehouseAddressItemModel
{
    public int WarehouseId { get; set; }

    public string WarehouseName { get; set; } = string.Empty;
}
