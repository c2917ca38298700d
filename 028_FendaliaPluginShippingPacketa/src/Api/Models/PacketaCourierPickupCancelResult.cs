/*
 * Reports the outcome of cancelling a courier pickup as a status plus an optional error message.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;

namespace Fendalia.Plugin.Shipping.Packeta.Api.Models
{
    public sealed class PacketaCourierPickupCancelResult
    {
        public PacketaCourierPickupStatus Status { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
