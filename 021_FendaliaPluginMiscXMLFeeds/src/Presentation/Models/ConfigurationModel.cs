/*
 * Form model for the admin page. Each setting has a matching _OverrideForStore flag, which
 * XmlFeedsAdminService fills only for a specific store and reads on save to choose between a
 * per-store value and the shared value. The lists fill the dropdowns, and the two URLs are not
 * read back on save.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Misc.XMLFeeds.Presentation.Models
{
    /// <summary>
    /// Model konfigurace pluginu. Používá se pro zobrazení a nastavení XML feedu v administraci.
    /// </summary>

    public record ConfigurationModel : BaseNopModel
    {
        /// <summary>
        /// 0 is the all-stores scope, in which the override flags stay false.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Plugins.Misc.XMLFeeds.Fields.EnableFeed")]
        public bool EnableFeed { get; set; }
        public bool EnableFeed_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.XMLFeeds.Fields.FeedAddress")]
        public string? FeedAddress { get; set; }
        public bool FeedAddress_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.XMLFeeds.Fields.FeedLanguage")]
        public string? FeedLanguage { get; set; }
        public bool FeedLanguage_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.XMLFeeds.Fields.FeedCurrency")]
        public string? FeedCurrency { get; set; }
        public bool FeedCurrency_OverrideForStore { get; set; }

        public IList<SelectListItem> AvailableLanguages { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> AvailableCurrencies { get; set; } = new List<SelectListItem>();

        /// <summary>
        /// Built as the store URL, then "/feed/", then the address. FeedBaseUrl is the same without
        /// the address.
        /// </summary>
        public string FullFeedUrl { get; set; } = string.Empty;
        public string FeedBaseUrl { get; set; } = string.Empty;
    }
}
