/*
 * Label generation outcomes; members after Ok number implicitly from 1 to 4.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Core.Enums;
public enum PacketaLabelStatus
{
    Ok = 0,
    ShipmentNotFound,
    MissingSettings,
    PacketaShipmentNotFound,
    Error
}
