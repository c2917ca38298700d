using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.CompanyAutocomplete
{
    /// <summary>
    /// Represents settings of the plugin
    /// </summary>
    public class CompanyAutocompleteSettings : ISettings
    {
        /// <summary>
        /// When false, the storefront consumer injects no script at all; InstallAsync sets it to
        /// true.
        /// </summary>
        public bool AutocompleteEnabled { get; set; }
        /// <summary>
        /// URL of Company Api
        /// </summary>
        public string ApiUrl { get; set; }
        /// <summary>
        /// BearerToken
        /// </summary>
        public string AuthorizationToken { get; set; }
    }
}
