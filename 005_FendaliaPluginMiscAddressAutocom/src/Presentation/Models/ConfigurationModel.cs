/*
 * Carries the configure form's values between the controller and the admin service: the three
 * settings, the store scope they were loaded for, and, for each setting, a flag telling whether
 * that store has its own value.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Presentation.Models
{
    public record ConfigurationModel : BaseNopModel
    {
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Plugins.Misc.AddressAutocomplete.Fields.AutocompleteEnabled")]
        public bool AutocompleteEnabled { get; set; }
        public bool AutocompleteEnabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.AddressAutocomplete.Fields.ApiUrl")]
        public string ApiUrl { get; set; }
        public bool ApiUrl_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.AddressAutocomplete.Fields.AuthorizationToken")]
        public string AuthorizationToken { get; set; }
        public bool AuthorizationToken_OverrideForStore { get; set; }
    }
}
