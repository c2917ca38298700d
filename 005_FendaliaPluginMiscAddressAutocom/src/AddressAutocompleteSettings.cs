using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.AddressAutocomplete
{
    /// <summary>
    /// Represents settings of 'Address Autocomplete' plugin
    /// </summary>
    public class AddressAutocompleteSettings : ISettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether address autocomplete functionality is enabled
        /// </summary>
        public bool AutocompleteEnabled { get; set; }
        
        /// <summary>
        /// Gets or sets the API URL for address autocomplete service
        /// </summary>
        public string ApiUrl { get; set; }
        
        /// <summary>
        /// Gets or sets the authorization token for API access
        /// </summary>
        public string AuthorizationToken { get; set; }
    }
}
