using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.DPD.Services.Interfaces
{
    /// <summary>
    /// Service interface for preparing DPD configuration model, saving configuration settings, and testing API connection.
    /// </summary>
    public interface IDPDConfigurationService
    {
        /// <summary>
        /// Prepares the configuration model for the DPD shipping method.
        /// </summary>
        /// <returns>A task containing the prepared configuration model.</returns>
        Task<ConfigurationModel> PrepareConfigurationModelAsync();

        /// <summary>
        /// Saves the configuration settings for the DPD shipping method.
        /// Clears ViewData error state before execution.
        /// Triggers cache clearing for geolocated pickup points after a successful save.
        /// </summary>
        /// <param name="model">The configuration model containing user inputs.</param>
        Task SaveConfigurationAsync(ConfigurationModel model);

        /// <summary>
        /// Test connection to DPD API.
        /// Returns success flag, localized error key, and optional error arguments.
        /// </summary>
        /// <returns>A tuple containing success flag, error message, and error arguments.</returns>
        Task<(bool Success, string Error, object[] ErrorParams)> TestConnectionAsync();
    }
}
