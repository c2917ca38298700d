using Fendalia.Nop.Shipping.Core.Enums;
using Fendalia.Plugin.Shipping.PPL.Core.Enums;
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings
{
    public class PPLSettings : ISettings
    {
        public bool ShippingEnabled { get; set; }
        /// <summary>
        /// The PPL Api URL
        /// </summary>
        public string ApiUrl { get; set; }

        /// <summary>
        /// The PPL client ID
        /// </summary>
        public string ClientID { get; set; }

        /// <summary>
        /// The PPL Client Secret
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Should we log all the details? (for debugging)
        /// </summary>
        public bool AdvancedLoggingEnabled { get; set; }

        /// <summary>
        /// The default package weight
        /// </summary>
        public int DefaultWeight { get; set; }

        /// <summary>
        /// The default package height
        /// </summary>
        public decimal DefaultHeight { get; set; }

        /// <summary>
        /// The default package width
        /// </summary>
        public decimal DefaultWidth { get; set; }

        /// <summary>
        /// The default package length
        /// </summary>
        public decimal DefaultLength { get; set; }

        /// <summary>
        /// The name of the payment method treated as cash on delivery.
        /// </summary>
        public string CashOnDeliveryPaymentMethod { get; set; }

        /// <summary>
        /// The options for the checkout widget
        /// </summary>
        public CheckoutWidgetMode CheckoutWidget { get; set; }

        /// <summary>
        /// Should nop order set to completed after successfully sent to carrier
        /// </summary>
        public bool SetOrderCompletedOnCarrierSubmission { get; set; }
    }
}
