/*
 * View model for the plugin settings at store scope. Each value from XMLFeedsSettings has a
 * matching _OverrideForStore flag. In the nopCommerce pattern, that flag marks a value saved for
 * the store in ActiveStoreScopeConfiguration instead of for all stores.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Presentation.Models;

/// <summary>
/// Represents plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// A value of 0 means the all-stores scope in nopCommerce. Any other value is the id of the
    /// store being edited.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Misc.XMLFeedsGeneral.Fields.EnableFeed")]
    public bool EnableFeed { get; set; }
    public bool EnableFeed_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.XMLFeedsGeneral.Fields.FeedAddress")]
    public string FeedAddress { get; set; }
    public bool FeedAddress_OverrideForStore { get; set; }

    /// <summary>
    /// Language and currency are strings here, as in XMLFeedsSettings, while feed records store
    /// them as integer ids.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.XMLFeedsGeneral.Fields.FeedLanguage")]
    public string FeedLanguage { get; set; }
    public bool FeedLanguage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.XMLFeedsGeneral.Fields.FeedCurrency")]
    public string FeedCurrency { get; set; }
    public bool FeedCurrency_OverrideForStore { get; set; }

    /// <summary>
    /// Option lists for the language and currency dropdowns. They start empty so the view never
    /// sees null.
    /// </summary>
    public IList<SelectListItem> AvailableLanguages { get; set; } = new List<SelectListItem>();

    public IList<SelectListItem> AvailableCurrencies { get; set; } = new List<SelectListItem>();

    public string FullFeedUrl { get; set; }

    public string FeedBaseUrl { get; set; }

    #endregion
}
