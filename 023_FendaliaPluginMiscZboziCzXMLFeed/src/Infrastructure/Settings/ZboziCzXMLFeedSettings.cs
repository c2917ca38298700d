using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Settings;

/// <summary>
/// Stored per store through ISettingService. Install saves only FeedEndpointName "products/all" and
/// EnableFeed true, so every other property starts at its type default: false, 0 or null.
/// </summary>
public class ZboziCzXMLFeedSettings : ISettings
{
    /// <summary>
    /// Gets or sets a value indicating whether the XML feed is enabled
    /// </summary>
    public bool EnableFeed { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether testing is enabled
    /// </summary>
    public bool EnableTesting { get; set; }
    
    /// <summary>
    /// Gets or sets the endpoint name for the feed
    /// </summary>
    public string FeedEndpointName { get; set; }
    
    /// <summary>
    /// Gets or sets the selected language for the feed
    /// </summary>
    public string SelectedFeedLanguage { get; set; }
    
    /// <summary>
    /// Gets or sets the selected currency for the feed
    /// </summary>
    public string SelectedFeedCurrency { get; set; }
    
    /// <summary>
    /// Gets or sets the currency used for product prices
    /// </summary>
    public string ProductCurrency { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether to include discounts
    /// </summary>
    public bool IncludeDiscounts { get; set; }
    
    /// <summary>
    /// Gets or sets the language code for text
    /// </summary>
    public string TextLanguageCode { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether to use attribute combinations
    /// </summary>
    public bool UseAttributeCombinations { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether to use specification attributes
    /// </summary>
    public bool UseSpecificationAttributes { get; set; }
    
    /// <summary>
    /// Gets or sets the size of product images
    /// </summary>
    public int ImageSize { get; set; }
    
    /// <summary>
    /// Gets or sets the minutes interval for generation of feed
    /// </summary>
    public int GenerateIntervalMinutes { get; set; }
    
    /// <summary>
    /// Gets or sets the maximum cost per click
    /// </summary>
    public decimal MaxCpc { get; set; }
    
    /// <summary>
    /// Gets or sets the maximum cost per click in offers
    /// </summary>
    public decimal MaxCpcInOffers { get; set; }
    
    /// <summary>
    /// Gets or sets the default product name source
    /// </summary>
    public string DefaultProductNameSource { get; set; }
    
    /// <summary>
    /// Gets or sets the default category name
    /// </summary>
    public string DefaultCategoryName { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether customer reviews are enabled
    /// </summary>
    public bool EnableCustomerReviews { get; set; }
    
    /// <summary>
    /// Gets or sets the text shown in consent popup
    /// </summary>
    public string ConsentPopupText { get; set; }
    
    /// <summary>
    /// Gets or sets the label for the consent checkbox
    /// </summary>
    public string ConsentCheckboxLabel { get; set; }
    
    /// <summary>
    /// Gets or sets the meaning of the consent checkbox
    /// </summary>
    public string ConsentCheckboxMeaning { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether Zbozi.cz conversion tracking is enabled
    /// </summary>
    public bool EnableZboziCzConversionTracking { get; set; }
    
    /// <summary>
    /// Gets or sets the establishment ID
    /// </summary>
    public int EstablishmentID { get; set; }
    
    /// <summary>
    /// Gets or sets the SKLIK conversion code ID
    /// </summary>
    public int SklikConversionCodeID { get; set; }
    
    /// <summary>
    /// Gets or sets the Zbozi.cz private key
    /// </summary>
    public string ZboziCzPrivateKey { get; set; }
    
    /// <summary>
    /// Gets or sets the tracking type
    /// </summary>
    public string TrackingType { get; set; }
    
    /// <summary>
    /// Gets or sets the Zbozi.cz conversion script
    /// </summary>
    public string ZboziCzConversionScript { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether retargeting is enabled
    /// </summary>
    public bool EnableRetargeting { get; set; }
    
    /// <summary>
    /// Gets or sets the retargeting ID
    /// </summary>
    public int RetargetingID { get; set; }
    
    /// <summary>
    /// Gets or sets the retargeting script
    /// </summary>
    public string RetargetingScript { get; set; }
}
