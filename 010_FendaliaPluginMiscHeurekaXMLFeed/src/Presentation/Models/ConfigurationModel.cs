/*
 * Carries the plugin's settings page data between controller and view, as a record derived from
 * the nopCommerce base model. Each setting usually has a display attribute that looks up its label
 * by localization resource key. Most also have a boolean companion named with an _OverrideForStore
 * suffix. Choice fields add a list of SelectListItem options. The Value of the chosen option binds
 * back into the matching string property, while the option lists only feed rendering.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;

/// <summary>
/// Represents a plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// Store scope value that travels with the form, so the override flags below can be read
    /// against it when the form is posted back.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    /// <summary>
    /// FeedAddress has no _OverrideForStore companion, unlike most settings below. FeedAddressCut
    /// next to it has neither a label attribute nor a flag.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.FeedAddress")]
    public string FeedAddress { get; set; }
    public string FeedAddressCut { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.EnableFeed")]
    public bool EnableFeed { get; set; }
    /// <summary>
    /// This is the pattern used from here on: a bool named after a setting plus _OverrideForStore
    /// records, one field at a time, whether the store-specific value is in use. A setting without
    /// such a companion has no per-store toggle.
    /// </summary>
    public bool EnableFeed_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.FeedEndpointName")]
    public string FeedEndpointName { get; set; }
    public bool FeedEndpointName_OverrideForStore { get; set; }

    /// <summary>
    /// Starts as an empty list, so a view can enumerate it even when no options were added. Unlike
    /// the other option lists, there is no matching selected-value property in this model.
    /// </summary>
    public IList<SelectListItem> AvailableCategories { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.SelectedFeedLanguage")]
    public string SelectedFeedLanguage { get; set; }
    public bool SelectedFeedLanguage_OverrideForStore { get; set; }
    /// <summary>
    /// The string Value of the chosen item here is what binds into SelectedFeedLanguage.
    /// AvailableFeedCurrencies works the same way for SelectedFeedCurrency.
    /// </summary>
    public IList<SelectListItem> AvailableFeedLanguages { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.SelectedFeedCurrency")]
    public string SelectedFeedCurrency { get; set; }
    public bool SelectedFeedCurrency_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableFeedCurrencies { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.TargetService")]
    public string TargetService { get; set; }
    public bool TargetService_OverrideForStore { get; set; }
    /// <summary>
    /// AvailableTargetServices, AvailableCurrencies and AvailableLanguages are typed as List rather
    /// than IList and have no initializer. They stay null until assigned, so they must be filled
    /// before a view iterates them.
    /// </summary>
    public List<SelectListItem> AvailableTargetServices { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.ProductCurrency")]
    public string ProductCurrency { get; set; }
    public bool ProductCurrency_OverrideForStore { get; set; }
    public List<SelectListItem> AvailableCurrencies { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.IncludeDiscounts")]
    public bool IncludeDiscounts { get; set; }
    public bool IncludeDiscounts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.TextLanguageCode")]
    public string TextLanguageCode { get; set; }
    public bool TextLanguageCode_OverrideForStore { get; set; }
    public List<SelectListItem> AvailableLanguages { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.UseAttributeCombinations")]
    public bool UseAttributeCombinations { get; set; }
    public bool UseAttributeCombinations_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.UseSpecificationAttributes")]
    public bool UseSpecificationAttributes { get; set; }
    public bool UseSpecificationAttributes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.ImageSize")]
    public int ImageSize { get; set; }
    public bool ImageSize_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.GenerateIntervalMinutes")]
    public int GenerateIntervalMinutes { get; set; }
    public bool GenerateIntervalMinutes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.MaxCpc")]
    public decimal MaxCpc { get; set; }
    public bool MaxCpc_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.DefaultProductNameSource")]
    public IList<string> DefaultProductNameSource { get; set; } = new List<string>();
    public bool DefaultProductNameSource_OverrideForStore { get; set; }
    /// <summary>
    /// These are the options offered for DefaultProductNameSource. Each selected item's Value
    /// becomes one entry in that list.
    /// </summary>
    public IList<SelectListItem> AvailableProductNameSources { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.DefaultCategoryName")]
    public string DefaultCategoryName { get; set; }
    public bool DefaultCategoryName_OverrideForStore { get; set; }
    /// <summary>
    /// These are the options for DefaultCategoryName. That property holds only the chosen Value
    /// string, not the whole item.
    /// </summary>
    public IList<SelectListItem> AvailableHeurekaCategories { get; set; } = new List<SelectListItem>();

    /// <summary>
    /// Has neither a label attribute nor an override flag, so it gets no localized label from an
    /// attribute and no per-store toggle.
    /// </summary>
    public string FeedUrl { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.EnableHeurekaVerifiedCustomers")]
    public bool EnableHeurekaVerifiedCustomers { get; set; }
    public bool EnableHeurekaVerifiedCustomers_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaSecretKey")]
    public string HeurekaSecretKey { get; set; }
    public bool HeurekaSecretKey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.ConsentPopupText")]
    public string ConsentPopupText { get; set; }
    public bool ConsentPopupText_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.ConsentCheckboxLabel")]
    public string ConsentCheckboxLabel { get; set; }
    public bool ConsentCheckboxLabel_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.ConsentCheckboxMeaning")]
    public string ConsentCheckboxMeaning { get; set; }
    public bool ConsentCheckboxMeaning_OverrideForStore { get; set; }
    /// <summary>
    /// The chosen item's Value string is what lands in ConsentCheckboxMeaning. Starting with an
    /// empty list keeps enumeration working when no options are supplied.
    /// </summary>
    public IList<SelectListItem> AvailableConsentCheckboxMeanings { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.EnableHeurekaWidget")]
    public bool EnableHeurekaWidget { get; set; }
    public bool EnableHeurekaWidget_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetKey")]
    public string HeurekaWidgetKey { get; set; }
    public bool HeurekaWidgetKey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetScript")]
    public string HeurekaWidgetScript { get; set; }
    public bool HeurekaWidgetScript_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetTopOffset")]
    public int HeurekaWidgetTopOffset { get; set; }
    public bool HeurekaWidgetTopOffset_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetPosition")]
    public string HeurekaWidgetPosition { get; set; }
    public bool HeurekaWidgetPosition_OverrideForStore { get; set; }
    /// <summary>
    /// These are the options for HeurekaWidgetPosition, which stores only the selected Value. Like
    /// the other initialized lists, this one is never null on a freshly constructed model.
    /// </summary>
    public IList<SelectListItem> AvailableWidgetPositions { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.EnableHeurekaConversionTracking")]
    public bool EnableHeurekaConversionTracking { get; set; }
    public bool EnableHeurekaConversionTracking_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaPublicKey")]
    public string HeurekaPublicKey { get; set; }
    public bool HeurekaPublicKey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaConversionScriptProductDetail")]
    public string HeurekaConversionScriptProductDetail { get; set; }
    public bool HeurekaConversionScriptProductDetail_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaConversionScriptOrderCompleted")]
    public string HeurekaConversionScriptOrderCompleted { get; set; }
    public bool HeurekaConversionScriptOrderCompleted_OverrideForStore { get; set; }
}
