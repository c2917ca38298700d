/*
 * Contract for loading the configure form model and saving it back to the plugin settings.
 */
using Fendalia.Plugin.Misc.AddressAutocomplete.Presentation.Models;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Services.Interfaces
{
    public interface IAddressAutocompleteAdminService
    {
        Task<ConfigurationModel> PrepareConfigurationModelAsync();
        Task SaveSettingsAsync(ConfigurationModel model);
    }
}
