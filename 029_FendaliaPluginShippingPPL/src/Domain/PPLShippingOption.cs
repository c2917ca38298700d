using Nop.Core;
using Nop.Core.Domain.Localization;

namespace Fendalia.Plugin.Shipping.PPL.Domain;

/// <summary>
/// A configurable delivery option whose weight, order-total, size and country limits decide where
/// it applies, and whose Price is charged.
/// </summary>
public class PPLShippingOption : BaseEntity, ILocalizedEntity
{
    /// <summary>
    /// Name used in admin
    /// </summary>
    public string InternalName { get; set; } = null!;

    /// <summary>
    /// Name shown to customer
    /// </summary>
    public string PublicName { get; set; } = null!;

    /// <summary>
    /// Description shown to customers
    /// </summary>
    public string? PublicDescription { get; set; }

    /// <summary>
    /// Display order in admin UI and public checkout
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Enabled option
    /// </summary>
    public bool Enabled { get; set; } = false;

    /// <summary>
    /// If true, this option requires PickupPoint selection
    /// </summary>
    public bool PickupPoint { get; set; }

    /// <summary>
    /// Whether delivery to PDB/APT (box) is allowed for this option.
    /// PP: false, PO/PR: true, PM: false.
    /// </summary>
    public bool AllowBoxDelivery { get; set; }

    /// <summary>
    /// Minimum cart weight allowed to use this option
    /// </summary>
    public decimal? MinWeight { get; set; }

    /// <summary>
    /// Maximum cart weight allowed to use this option
    /// </summary>
    public decimal? MaxWeight { get; set; }

    /// <summary>
    /// Null means no limit on that side; the seeded options set only the maximum.
    /// </summary>
    public decimal? MinOrderTotal { get; set; }
    public decimal? MaxOrderTotal { get; set; }

    /// <summary>
    /// Allowed formula to check dimensions e.g.{WIDTH},{HEIGHT},{LENGTH}
    /// </summary>
    public string? AllowedDimensionsFormula { get; set; }
    

    /// <summary>
    /// If empty, applies to all countries
    /// </summary>
    public string? TargetCountryIso2 { get; set; }

    /// <summary>
    /// Seeded as a whole number in the shop's currency, for example 75 for CZ pickup up to 5 kg.
    /// </summary>
    public decimal Price { get; set; }
}
