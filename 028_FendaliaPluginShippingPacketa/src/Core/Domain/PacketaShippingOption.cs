/*
 * Stores one configurable shipping option as a localizable entity. It holds internal and public
 * names, a description and ordering values, and switches for enabling, pickup-point delivery and
 * widget behaviour. It also holds weight and order-total bounds, a dimensions formula, a
 * two-letter target country code and a fixed price. Each bound and SortOrder is nullable, so any
 * of them can be left unset on its own, while DisplayOrder always has a value.
 */
using Nop.Core;
using Nop.Core.Domain.Localization;

namespace Fendalia.Plugin.Shipping.Packeta.Core.Domain
{
    public class PacketaShippingOption : BaseEntity, ILocalizedEntity
    {
        public string InternalName { get; set; }
        public string PublicName { get; set; }
        public string PublicDescription { get; set; }
        public int DisplayOrder { get; set; }
        public int? SortOrder { get; set; }

        public bool Enabled { get; set; }
        public bool PickupPoint { get; set; }
        public bool RequireDropoffCapability { get; set; }
        public bool IgnoreWeightInWidget { get; set; }
        public bool AlwaysShow { get; set; }

        public decimal? MinWeight { get; set; }
        public decimal? MaxWeight { get; set; }

        public decimal? MinOrderTotal { get; set; }
        public decimal? MaxOrderTotal { get; set; }

        public string AllowedDimensionsFormula { get; set; }
        public string TargetCountryIso2 { get; set; }

        public decimal Price { get; set; }
    }
}
