namespace Fendalia.Plugin.Shipping.Packeta.Domain;

using Nop.Core;
using Nop.Core.Domain.Localization;

/// <summary>
/// Represents Packeta shipping method.
/// </summary>
public class PacketaShippingOption: BaseEntity, ILocalizedEntity
{
    #region Basic shipping method info

    /// <summary>
    /// Gets or sets the internal system name of this shipping method
    /// </summary>
    public string InternalName { get; set; }

    /// <summary>
    /// Gets or sets the public name of this shipping method
    /// </summary>
    public string PublicName { get; set; }

    /// <summary>
    /// Gets or sets the description of this shipping method
    /// </summary>
    public string PublicDescription { get; set; }

    /// <summary>
    /// Gets or sets the display order
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets the sort order
    /// </summary>
    public int? SortOrder { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this shipping method is enabled
    /// </summary>
    public bool Enabled { get; set; }

    #endregion

    #region Packeta parameters

    /// <summary>
    /// Gets or sets a value indicating whether this shipping method is configured to deliver to a pickup point.
    /// </summary>
    public bool PickupPoint { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether we should propose to destinations that require packet dropoff capability.
    /// This parameter is ignored for pick up point type shipping methods.
    /// </summary>
    public bool RequireDropoffCapability { get; set; }

    #endregion

    /// <summary>
    /// Gets or sets a value indicating whether to ignore the weight in the pickup point widget.
    /// </summary>
    public bool IgnoreWeightInWidget { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this option is always shown.
    /// </summary>
    public bool AlwaysShow
    {
        // Shown regardless of the weight, order total and dimension limits when true.
        get; set;
    }

    /// <summary>
    /// Gets or sets the shipping price.
    /// </summary>
    public decimal Price { get; set; }

    /// <summary>
    /// Gets or sets the min weight for this option (if set). Includes item qty
    /// </summary>
    public decimal? MinWeight { get; set; }

    /// <summary>
    /// Gets or sets the max weight for this option (if set). Includes item qty
    /// </summary>
    public decimal? MaxWeight { get; set; }

    /// <summary>
    /// Gets or sets the min order total for this option (if set).
    /// </summary>
    public decimal? MinOrderTotal { get; set; }

    /// <summary>
    /// Gets or sets the max order total for this option (if set).
    /// </summary>
    public decimal? MaxOrderTotal { get; set; }

    /// <summary>
    /// Gets or sets the dimension formula
    /// </summary>
    public string AllowedDimensionsFormula { get; set; }

    /// <summary>
    /// Gets or sets a target country iso2 for this method
    /// </summary>
    public string TargetCountryIso2 { get; set; }
}
