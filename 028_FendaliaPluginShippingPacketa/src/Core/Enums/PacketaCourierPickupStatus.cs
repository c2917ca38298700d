/*
 * Result codes for courier pickup requests; the values are spaced, not consecutive.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Core.Enums;
public enum PacketaCourierPickupStatus
{
    Ok = 0,
    MissingSettings = 10,
    InvalidRequest = 20,
    Error = 99
}
