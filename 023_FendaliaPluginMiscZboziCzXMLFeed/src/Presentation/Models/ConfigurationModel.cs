/*
 * Carries the settings an admin form edits for a Zbozi.cz XML product feed, covering the feed
 * itself, prices, names, images, categories, customer reviews, conversion tracking and
 * retargeting. Most settings come as a pair: a value with its label taken from a locale resource
 * key, and a boolean of the same name ending in _OverrideForStore, following nopCommerce's
 * multi-store settings pattern. Each single choice is a string that binds to the Value of an item
 * in a matching Available… list. The model has no validation attributes, so any value that parses
 * for its type is accepted on binding.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;

/// <summary>
/// Being a record derived from BaseNopModel, two instances compare equal when all their property
/// values match, and copies can be made with a with-expression.
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// Store scope the _OverrideForStore flags are tied to under the nopCommerce pattern; nothing
    /// in this type sets or checks it.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    /// <summary>
    /// NopResourceDisplayName makes the form label come from this locale resource key, so renaming
    /// a key needs a matching resource entry or the label will not resolve.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.FeedAddress")]
    public string FeedAddress { get; set; }
    /// <summary>
    /// Unlike the other settings, FeedAddress and FeedAddressCut have no override flag, and
    /// FeedAddressCut has no display label resource.
    /// </summary>
    public string FeedAddressCut { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.EnableFeed")]
    public bool EnableFeed { get; set; }
    public bool EnableFeed_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.EnableTesting")]
    public bool EnableTesting { get; set; }
    public bool EnableTesting_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.FeedEndpointName")]
    public string FeedEndpointName { get; set; }
    public bool FeedEndpointName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.SelectedFeedLanguage")]
    public string SelectedFeedLanguage { get; set; }
    public bool SelectedFeedLanguage_OverrideForStore { get; set; }

    /// <summary>
    /// Every Available… list starts as an empty list, so a new model never hands a view a null
    /// list; it stays empty until something fills it.
    /// </summary>
    public IList<SelectListItem> AvailableFeedLanguages { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.SelectedFeedCurrency")]
    public string SelectedFeedCurrency { get; set; }
    public bool SelectedFeedCurrency_OverrideForStore { get; set; }

    public IList<SelectListItem> AvailableFeedCurrencies { get; set; } = new List<SelectListItem>();

    /// <summary>
    /// ProductCurrency picks from AvailableCurrencies, a separate list from AvailableFeedCurrencies
    /// used by SelectedFeedCurrency.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ProductCurrency")]
    public string ProductCurrency { get; set; }
    public bool ProductCurrency_OverrideForStore { get; set; }

    public IList<SelectListItem> AvailableCurrencies { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.IncludeDiscounts")]
    public bool IncludeDiscounts { get; set; }
    public bool IncludeDiscounts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.TextLanguageCode")]
    public string TextLanguageCode { get; set; }
    public bool TextLanguageCode_OverrideForStore { get; set; }

    public IList<SelectListItem> AvailableLanguages { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.UseAttributeCombinations")]
    public bool UseAttributeCombinations { get; set; }
    public bool UseAttributeCombinations_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.UseSpecificationAttributes")]
    public bool UseSpecificationAttributes { get; set; }
    public bool UseSpecificationAttributes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ImageSize")]
    public int ImageSize { get; set; }
    public bool ImageSize_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.GenerateIntervalMinutes")]
    public int GenerateIntervalMinutes { get; set; }
    public bool GenerateIntervalMinutes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.MaxCpc")]
    public decimal MaxCpc { get; set; }
    public bool MaxCpc_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.MaxCpcInOffers")]
    public decimal MaxCpcInOffers { get; set; }
    public bool MaxCpcInOffers_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.DefaultProductNameSource")]
    public IList<string> DefaultProductNameSource { get; set; } = new List<string>();
    public bool DefaultProductNameSource_OverrideForStore { get; set; }

    public IList<SelectListItem> AvailableProductNameSources { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.DefaultCategoryName")]
    public string DefaultCategoryName { get; set; }
    public bool DefaultCategoryName_OverrideForStore { get; set; }

    public IList<SelectListItem> AvailableZboziCategories { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.EnableCustomerReviews")]
    public bool EnableCustomerReviews { get; set; }
    public bool EnableCustomerReviews_OverrideForStore { get; set; }

    /// <summary>
    /// The three consent settings are stored as free text, apart from the checkbox meaning, which
    /// is chosen from AvailableConsentCheckboxMeanings.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentPopupText")]
    public string ConsentPopupText { get; set; }
    public bool ConsentPopupText_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentCheckboxLabel")]
    public string ConsentCheckboxLabel { get; set; }
    public bool ConsentCheckboxLabel_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentCheckboxMeaning")]
    public string ConsentCheckboxMeaning { get; set; }
    public bool ConsentCheckboxMeaning_OverrideForStore { get; set; }

    public IList<SelectListItem> AvailableConsentCheckboxMeanings { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.EnableZboziCzConversionTracking")]
    public bool EnableZboziCzConversionTracking { get; set; }
    public bool EnableZboziCzConversionTracking_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.EstablishmentID")]
    public int EstablishmentID { get; set; }
    public bool EstablishmentID_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.SklikConversionCodeID")]
    public int SklikConversionCodeID { get; set; }
    public bool SklikConversionCodeID_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ZboziCzPrivateKey")]
    public string ZboziCzPrivateKey { get; set; }
    public bool ZboziCzPrivateKey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.TrackingType")]
    public string TrackingType { get; set; }
    public bool TrackingType_OverrideForStore { get; set; }

    public IList<SelectListItem> AvailableTrackingTypes { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ZboziCzConversionScript")]
    public string ZboziCzConversionScript { get; set; }
    public bool ZboziCzConversionScript_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.EnableRetargeting")]
    public bool EnableRetargeting { get; set; }
    public bool EnableRetargeting_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.RetargetingID")]
    public int RetargetingID { get; set; }
    public bool RetargetingID_OverrideForStore { get; set; }

    /// <summary>
    /// RetargetingScript, like ZboziCzConversionScript, is stored as free text with no format check
    /// on this model.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.RetargetingScript")]
    public string RetargetingScript { get; set; }
    public bool RetargetingScript_OverrideForStore { get; set; }
}
