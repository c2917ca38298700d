using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.GeneralExport.Models
{
    /// <summary>
    /// Represents plugin configuration model
    /// </summary>
    public record ConfigurationModel : BaseNopModel
    {
        #region Ctor

        public ConfigurationModel() { }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the active store scope configuration
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the feed address (URL), e.g., /api/export
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.GeneralExport.Fields.FeedAddress")]
        public string FeedAddress { get; set; }
        /// <summary>
        /// Set only when a single store is in scope; the admin view then saves FeedAddress per
        /// store instead of for all stores.
        /// </summary>
        public bool FeedAddress_OverrideForStore { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the feed is enabled
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.GeneralExport.Fields.EnableFeed")]
        public bool EnableFeed { get; set; }
        /// <summary>
        /// Same per-store override flag as above, for EnableFeed; it stays false when the scope is
        /// all stores.
        /// </summary>
        public bool EnableFeed_OverrideForStore { get; set; }

        #endregion
    }
}
