/*
 * Admin form model for the feed settings. Each editable field has an _OverrideForStore flag that
 * marks whether it is saved per store for the active store scope. The select lists and URLs are
 * display-only values filled by the admin service.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.XMLFeeds.Models;

/// <summary>
/// Represents a configuration model of the XML feeds plugin
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    public ConfigurationModel()
    {
        // The lists start empty so the view can enumerate them even before the service fills them.
        AvailableLanguages = new List<SelectListItem>();
        AvailableCurrencies = new List<SelectListItem>();
    }

    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Misc.XMLFeeds.Fields.EnableFeed")]
    public bool EnableFeed { get; set; }
    public bool EnableFeed_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.XMLFeeds.Fields.FeedAddress")]
    public string FeedAddress { get; set; }
    public bool FeedAddress_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.XMLFeeds.Fields.FeedLanguage")]
    public string FeedLanguage { get; set; }
    public bool FeedLanguage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.XMLFeeds.Fields.FeedCurrency")]
    public string FeedCurrency { get; set; }
    public bool FeedCurrency_OverrideForStore { get; set; }

    public IList<SelectListItem> AvailableLanguages { get; set; }
    public IList<SelectListItem> AvailableCurrencies { get; set; }

    /// <summary>
    /// Computed from the store URL and the feed address when the form is prepared; never written
    /// back to the settings.
    /// </summary>
    public string FullFeedUrl { get; set; }
    public string FeedBaseUrl { get; set; }
}
