/*
 * Gives the start and end times of a courier pickup window.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Api.Models
{
    public sealed class PacketaPickupWindowModel
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }
}
