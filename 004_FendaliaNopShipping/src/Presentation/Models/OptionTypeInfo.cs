namespace Fendalia.Nop.Shipping.Presentation.Models;

/// <summary>
/// Info o typu dopravní služby: pickup (výdejní místo), box delivery, země.
/// </summary>
public class OptionTypeInfo
{
    /// <summary>
    /// Describes one shipping option type; CountryIso2 may be null.
    /// </summary>
    public bool Pickup { get; set; }
    public bool AllowBoxDelivery { get; set; }
    public string? CountryIso2 { get; set; }
}
