using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed;

/// <summary>
/// Represents plugin settings
/// </summary>
public class HeurekaXMLFeedSettings : ISettings
{
    #region Feed Settings

    /// <summary>
    /// Gets or sets whether to enable XML feed generation
    /// </summary>
    public bool EnableFeed { get; set; }

    /// <summary>
    /// Gets or sets the XML feed endpoint name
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
    /// Gets or sets the target service
    /// </summary>
    public string TargetService { get; set; }

    /// <summary>
    /// Gets or sets the product currency
    /// </summary>
    public string ProductCurrency { get; set; }

    /// <summary>
    /// Gets or sets whether to include discounts
    /// </summary>
    public bool IncludeDiscounts { get; set; }

    /// <summary>
    /// Gets or sets the text language code
    /// </summary>
    public string TextLanguageCode { get; set; }

    /// <summary>
    /// Gets or sets whether to use attribute combinations
    /// </summary>
    public bool UseAttributeCombinations { get; set; }

    /// <summary>
    /// Gets or sets whether to use specification attributes
    /// </summary>
    public bool UseSpecificationAttributes { get; set; }

    /// <summary>
    /// Gets or sets the image size
    /// </summary>
    public int ImageSize { get; set; }

    /// <summary>
    /// Gets or sets the interval in minutes between feed regenerations
    /// </summary>
    public int GenerateIntervalMinutes { get; set; }

    /// <summary>
    /// Gets or sets the maximum CPC bid
    /// </summary>
    public decimal MaxCpc { get; set; }

    /// <summary>
    /// Gets or sets the default source for the product name
    /// </summary>
    public string DefaultProductNameSource { get; set; }

    /// <summary>
    /// Gets or sets the default category name
    /// </summary>
    public string DefaultCategoryName { get; set; }

    #endregion

    #region Heureka Verified Customers

    /// <summary>
    /// Gets or sets whether to enable Heureka Verified Customers service
    /// </summary>
    public bool EnableHeurekaVerifiedCustomers { get; set; }

    /// <summary>
    /// Gets or sets the secret API key
    /// </summary>
    public string HeurekaSecretKey { get; set; }

    /// <summary>
    /// Gets or sets the consent popup text
    /// </summary>
    public string ConsentPopupText { get; set; }

    /// <summary>
    /// Gets or sets the consent checkbox label text
    /// </summary>
    public string ConsentCheckboxLabel { get; set; }

    /// <summary>
    /// Gets or sets the consent checkbox meaning/legal text
    /// </summary>
    public string ConsentCheckboxMeaning { get; set; }

    #endregion

    #region Heureka Widget

    /// <summary>
    /// Gets or sets whether to enable the Heureka widget
    /// </summary>
    public bool EnableHeurekaWidget { get; set; }

    /// <summary>
    /// Gets or sets the Heureka Widget key
    /// </summary>
    public string HeurekaWidgetKey { get; set; }

    /// <summary>
    /// Gets or sets the Heureka Widget script
    /// </summary>
    public string HeurekaWidgetScript { get; set; }

    /// <summary>
    /// Gets or sets the widget top offset
    /// </summary>
    public int HeurekaWidgetTopOffset { get; set; }

    /// <summary>
    /// Gets or sets the widget position
    /// </summary>
    public string HeurekaWidgetPosition { get; set; }

    #endregion

    #region Heureka Conversion Tracking

    /// <summary>
    /// Gets or sets whether to enable Heureka conversion tracking
    /// </summary>
    public bool EnableHeurekaConversionTracking { get; set; }

    /// <summary>
    /// Gets or sets the Heureka Public Key
    /// </summary>
    public string HeurekaPublicKey { get; set; }

    /// <summary>
    /// Gets or sets the Heureka Product Detail tracking script
    /// </summary>
    public string HeurekaConversionScriptProductDetail { get; set; }

    /// <summary>
    /// Gets or sets the Heureka Order Completed tracking script
    /// </summary>
    public string HeurekaConversionScriptOrderCompleted { get; set; }

    #endregion
}
