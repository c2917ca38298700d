/*
 * Reports the outcome of creating a courier pickup: a status, nullable pickup and external
 * identifiers, and an optional error message.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;

namespace Fendalia.Plugin.Shipping.Packeta.Api.Models
{
    public sealed class PacketaCourierPickupResult
    {
        public PacketaCourierPickupStatus Status { get; set; }
        public string? PickupId { get; set; }
        public string? ExternalId { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
