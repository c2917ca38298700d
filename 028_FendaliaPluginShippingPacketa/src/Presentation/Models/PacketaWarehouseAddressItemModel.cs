/*
 * Links a warehouse id and name to a Packeta address id. The name starts empty and the address id
 * starts null.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Models
{
    public class PacketaWarehouseAddressItemModel
    {
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; } = string.Empty;
        public string PacketaAddressId { get; set; }
    }
}
