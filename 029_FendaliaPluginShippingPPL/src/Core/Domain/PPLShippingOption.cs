using Nop.Core;
using Nop.Core.Domain.Localization;

namespace Fendalia.Plugin.Shipping.PPL.Core.Domain;

/// <summary>
/// Represents a shipping option for PPL
/// </summary>
public class PPLShippingOption : BaseEntity, ILocalizedEntity
{
    /// <summary>
    /// Gets or sets the internal name in Shipping methods and Checkout
    /// </summary>
    public string InternalName { get; set; }

    /// <summary>
    /// Gets or sets the public name in Shipping methods and Checkout
    /// </summary>
    public string PublicName { get; set; }

    /// <summary>
    /// Gets or sets the public description to use in Checkout
    /// </summary>
    public string PublicDescription { get; set; }

    /// <summary>
    /// Gets or sets the display order of the shipping option
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the shipping option is enabled
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the shipping type is a pickup point
    /// </summary>
    public bool PickupPoint { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether delivery to a box is allowed
    /// </summary>
    public bool AllowBoxDelivery { get; set; }

    /// <summary>
    /// Null means there is no bound; the same applies to the other limits below.
    /// </summary>
    public decimal? MinWeight { get; set; }

    public decimal? MaxWeight { get; set; }

    public decimal? MinOrderTotal { get; set; }

    public decimal? MaxOrderTotal { get; set; }

    /// <summary>
    /// Gets or sets the formula of allowed dimensions
    /// </summary>
    public string AllowedDimensionsFormula { get; set; }

    /// <summary>
    /// The target country decides the shipment currency when an order is placed; an empty value is
    /// passed on to the currency resolver.
    /// </summary>
    public string TargetCountryIso2 { get; set; }

    /// <summary>
    /// Gets or sets additional shipping charge
    /// </summary>
    public decimal Price { get; set; }
}
