using Fendalia.Plugin.Misc.CompanyAutocomplete.Presentation.Models;

namespace Fendalia.Plugin.Misc.CompanyAutocomplete.Services.Interfaces
{
    /// <summary>
    /// Service for company Autocomplete in admin
    /// </summary>
    public interface ICompanyAutocompleteAdminService
    {
        /// <summary>
        /// Prepares a configuration model
        /// </summary>
        /// <returns>A task that contains the model</returns>
        Task<ConfigurationModel> PrepareConfigurationModelAsync();
        /// <summary>
        /// save new setting values
        /// </summary>
        /// <param name="model">configuration model</param>
        /// <returns> A task that represents the asynchronous operation</returns>
        Task SaveSettingsAsync(ConfigurationModel model);

    }
}
