/*
 * Carries plugin settings between the configuration page and the admin service. Each setting has a
 * companion _OverrideForStore flag that tells whether the value is stored for the selected store
 * rather than inherited from the all-store value. ActiveStoreScopeConfiguration holds that store
 * id, and 0 means all stores.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.CompanyAutocomplete.Presentation.Models
{
    /// <summary>
    /// Represents a configuration model
    /// </summary>
    public record ConfigurationModel : BaseNopModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets value of active scope store
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// Display labels come from locale resources under the plugin prefix.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.CompanyAutocomplete.Fields.AutocompleteEnabled")]
        public bool AutocompleteEnabled { get; set; }
        public bool AutocompleteEnabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.CompanyAutocomplete.Fields.ApiUrl")]
        public string ApiUrl { get; set; }
        public bool ApiUrl_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.CompanyAutocomplete.Fields.AuthorizationToken")]
        public string AuthorizationToken { get; set; }
        public bool AuthorizationToken_OverrideForStore { get; set; }

        #endregion
    }
}
