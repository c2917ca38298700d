/*
 * Mutable holder for one pickup point or address, with identifiers, address parts, a preformatted
 * address, the carrier id and a flag telling whether it is a pickup point.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Models;

public class PacketaPickupPointModel
{
    public string? Id { get; set; }

    public string? Name { get; set; }

    public string? Street { get; set; }

    public string? City { get; set; }

    public string? Zip { get; set; }

    public string? Country { get; set; }

    public int CarrierId { get; set; }

    public string? CarrierPickupPointId { get; set; }

    public string? FormattedAddress { get; set; }

    public bool IsPickupPoint { get; set; }
}
