/*
 * Carries what a courier pickup request needs: a shop string, an address id, a pickup address, a
 * time window, packet ids and an optional note. The nested models and the packet list start out
 * non-null.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Api.Models
{
    public sealed class PacketaCreateCourierPickupRequest
    {
        public string Eshop { get; set; } = "";
        public uint AddressId { get; set; }
        public PacketaPickupAddressModel PickupAddress { get; set; } = new();
        public PacketaPickupWindowModel PickupWindow { get; set; } = new();
        public IList<string> PacketIds { get; set; } = new List<string>();
        public string? Note { get; set; }
    }
}
