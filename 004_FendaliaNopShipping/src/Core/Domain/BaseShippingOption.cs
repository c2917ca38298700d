using Nop.Core.Domain.Localization;

namespace Fendalia.Nop.Shipping.Core.Domain
{
    /// <summary>
    /// These are shared settings for a carrier shipping option. The public text can be localized
    /// through ILocalizedEntity.
    /// </summary>
    public class BaseShippingOption : global::Nop.Core.BaseEntity, ILocalizedEntity
    {
        /// <summary>
        /// Gets or sets the internal name.
        /// </summary>
        public string InternalName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the public name.
        /// </summary>
        public string PublicName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the public description.
        /// </summary>
        public string PublicDescription { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the shipping option is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the shipping option is pickup.
        /// </summary>
        public bool PickupPoint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether cash on delivery payment method is forbidden.
        /// </summary>
        public bool ForbidCashOnDeliveryPaymentMethod { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether box delivery is allowed.
        /// </summary>
        public bool AllowBoxDelivery { get; set; }

        /// <summary>
        /// Gets or sets the target country identifier.
        /// </summary>
        public string TargetCountryIso2 { get; set; } = "CZ";

        /// <summary>
        /// Gets or sets the minimum weight in kg.
        /// </summary>
        public decimal? MinWeight { get; set; }

        /// <summary>
        /// Gets or sets the maximum weight in kg.
        /// </summary>
        public decimal? MaxWeight { get; set; }

        /// <summary>
        /// Gets or sets the minimum order total price.
        /// </summary>
        public decimal? MinOrderTotal { get; set; }

        /// <summary>
        /// Gets or sets the maximum order total price.
        /// </summary>
        public decimal? MaxOrderTotal { get; set; }

        /// <summary>
        /// Gets or sets the allowed dimensions formula.
        /// </summary>
        public string? AllowedDimensionsFormula { get; set; }
    }
}
