/*
 * Per-store plugin settings, loaded through ISettingService.LoadSettingAsync and labelled by the
 * locale resources the plugin writes at install and update. The properties fall into groups for
 * feed generation, pricing and CPC, naming defaults, customer reviews and consent, conversion
 * tracking, and retargeting. Of these, ZboziCzConversionSender reads only ZboziCzPrivateKey and
 * EstablishmentID. Unset values keep the C# defaults: false, 0 or null.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed
{
    public class ZboziCzXMLFeedSettings : ISettings
    {
        public bool EnableFeed { get; set; }

        public string ProductCurrency { get; set; }
        public bool IncludeDiscounts { get; set; }
        public string TextLanguageCode { get; set; }

        public bool UseAttributeCombinations { get; set; }
        public bool UseSpecificationAttributes { get; set; }
        public int ImageSize { get; set; }

        public int GenerateIntervalMinutes { get; set; }
        /// <summary>
        /// Both CPC limits are decimals, so fractional currency amounts are kept without
        /// floating-point rounding.
        /// </summary>
        public decimal MaxCpc { get; set; }
        public decimal MaxCpcInOffers { get; set; }

        public string DefaultProductNameSource { get; set; }
        public string DefaultCategoryName { get; set; }

        public bool EnableCustomerReviews { get; set; }
        public string ConsentPopupText { get; set; }
        public string ConsentCheckboxLabel { get; set; }
        public string ConsentCheckboxMeaning { get; set; }


        public bool EnableZboziCzConversionTracking { get; set; }
        /// <summary>
        /// Becomes a path segment of the conversion URL in ZboziCzConversionSender; 0 when never
        /// configured.
        /// </summary>
        public int EstablishmentID { get; set; }
        public int SklikConversionCodeID { get; set; }
        /// <summary>
        /// Sent as privateKey in the body of every conversion request.
        /// </summary>
        public string ZboziCzPrivateKey { get; set; }
        public string TrackingType { get; set; }
        public string ZboziCzConversionScript { get; set; }

        public bool EnableRetargeting { get; set; }
        public int RetargetingID { get; set; }
        public string RetargetingScript { get; set; }
    }

}
