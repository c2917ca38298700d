/*
 * Carries the per-language texts of the payment method's configuration, one instance per
 * LanguageId, for editing localized values of those settings.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Payments.QRPayment.Presentation.Models
{
    public record ConfigurationLocalizedModel : ILocalizedLocaleModel
    {
        public int LanguageId { get; set; }
        public string ShortDescription { get; set; }
        public string MethodDescription { get; set; }
        public string CheckoutInfo { get; set; }
        public string AdditionalInfo { get; set; }
    }
}
