/*
 * Carries the plugin's settings between the admin configuration form and the code that loads and
 * saves them, following the nopCommerce model pattern. Almost every setting has a matching boolean
 * _OverrideForStore flag. Several settings also have an Available list that supplies the choices
 * for a drop-down. The constructor sets every list property to an empty list, so a view or model
 * binder can enumerate them before anything fills them.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Models;

/// <summary>
/// Represents plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    public ConfigurationModel()
    {
        // All seven collections start empty rather than null. Whatever builds the form must add
        // the real choices, or the drop-downs render with no options.
        AvailableCurrencies = new List<SelectListItem>();
        AvailableLanguages = new List<SelectListItem>();
        // Unlike the single-choice settings, this holds several strings, so more than one name
        // source can be picked at once. An empty list means none is chosen.
        DefaultProductNameSource = new List<string>();
        AvailableProductNameSources = new List<SelectListItem>();
        AvailableZboziCategories = new List<SelectListItem>();
        AvailableConsentCheckboxMeanings = new List<SelectListItem>();
        AvailableTrackingTypes = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Holds the store whose settings are being edited. In nopCommerce's multi-store settings
    /// pattern, zero stands for all stores, and the _OverrideForStore flags matter only when this
    /// is nonzero.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    /// <summary>
    /// The attribute takes the form label from the localized resource with this key. Renaming a key
    /// here needs a matching resource string, or the label shows the raw key.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.EnableFeed")]
    public bool EnableFeed { get; set; }
    /// <summary>
    /// Tells whether EnableFeed is stored for the selected store instead of being inherited from
    /// the shared value. Every setting below pairs with a flag in the same way.
    /// </summary>
    public bool EnableFeed_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ProductCurrency")]
    public string ProductCurrency { get; set; }
    public bool ProductCurrency_OverrideForStore { get; set; }
    /// <summary>
    /// Choices for ProductCurrency. The selected item's value is what binds back into the string
    /// property.
    /// </summary>
    public IList<SelectListItem> AvailableCurrencies { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.IncludeDiscounts")]
    public bool IncludeDiscounts { get; set; }
    public bool IncludeDiscounts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.TextLanguageCode")]
    public string TextLanguageCode { get; set; }
    public bool TextLanguageCode_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableLanguages { get; set; }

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

    /// <summary>
    /// Gets or sets default product name options
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.DefaultProductNameSource")]
    public IList<string> DefaultProductNameSource { get; set; }
    public bool DefaultProductNameSource_OverrideForStore { get; set; }

    /// <summary>
    /// Gets or sets available product name options for selection
    /// </summary>
    public IList<SelectListItem> AvailableProductNameSources { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.DefaultCategoryName")]
    public string DefaultCategoryName { get; set; }
    public bool DefaultCategoryName_OverrideForStore { get; set; }
    /// <summary>
    /// Choices for DefaultCategoryName, which itself stays a single string.
    /// </summary>
    public IList<SelectListItem> AvailableZboziCategories { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.EnableCustomerReviews")]
    public bool EnableCustomerReviews { get; set; }
    public bool EnableCustomerReviews_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentPopupText")]
    public string ConsentPopupText { get; set; }
    public bool ConsentPopupText_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentCheckboxLabel")]
    public string ConsentCheckboxLabel { get; set; }
    public bool ConsentCheckboxLabel_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentCheckboxMeaning")]
    public string ConsentCheckboxMeaning { get; set; }
    public bool ConsentCheckboxMeaning_OverrideForStore { get; set; }
    /// <summary>
    /// Choices for ConsentCheckboxMeaning, bound back as the selected item's string value.
    /// </summary>
    public IList<SelectListItem> AvailableConsentCheckboxMeanings { get; set; }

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
    /// <summary>
    /// Choices for TrackingType, bound back as the selected item's string value.
    /// </summary>
    public IList<SelectListItem> AvailableTrackingTypes { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.ZboziCzConversionScript")]
    public string ZboziCzConversionScript { get; set; }
    public bool ZboziCzConversionScript_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.EnableRetargeting")]
    public bool EnableRetargeting { get; set; }
    public bool EnableRetargeting_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.RetargetingID")]
    public int RetargetingID { get; set; }
    public bool RetargetingID_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ZboziCzXMLFeed.Fields.RetargetingScript")]
    public string RetargetingScript { get; set; }
    public bool RetargetingScript_OverrideForStore { get; set; }
    #endregion
}
