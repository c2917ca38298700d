using Nop.Web.Framework.Models;

namespace Fendalia.Nop.Shipping.Presentation.Models;

/// <summary>
/// Model výdejního místa.
/// </summary>
public class PickupPointModel
{
    /// <summary>
    /// Carrier identifier, separate from the point's own string Id.
    /// </summary>
    public int CarrierId { get; set; }

    /// <summary>ID výdejního místa</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>ID výdejního místa u dopravce</summary>
    public string? CarrierPickupPointId { get; set; }

    /// <summary>
    /// Distinguishes pickup points from other location kinds in the same model.
    /// </summary>
    public bool IsPickupPoint { get; set; }

    /// <summary>Název pobočky/výdejního místa</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Ulice a číslo popisné</summary>
    public string Street { get; set; } = string.Empty;

    /// <summary>Město</summary>
    public string City { get; set; } = string.Empty;

    /// <summary>Poštovní směrovací číslo</summary>
    public string Zip { get; set; } = string.Empty;

    /// <summary>Kód země (např. CZ)</summary>
    public string Country { get; set; } = string.Empty;

    /// <summary>Formátovaná adresa</summary>
    public string? FormattedAddress { get; set; } = string.Empty;
}
