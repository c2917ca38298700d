using Fendalia.Nop.Shipping.Core.Domain;

namespace Fendalia.Plugin.Shipping.DPD.Core.Domain
{
    /// <summary>
    /// Price is the only field added here; everything else comes from BaseShippingOption.
    /// </summary>
    public class DPDShippingOption : BaseShippingOption
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value of Price
        /// </summary>
        public decimal Price { get; set; }

        #endregion
    }
}
