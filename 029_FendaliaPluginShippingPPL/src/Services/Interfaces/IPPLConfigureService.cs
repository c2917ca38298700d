using Fendalia.Plugin.Shipping.PPL.Presentation.Models;

namespace Fendalia.Plugin.Shipping.PPL.Services.Interfaces;

/// <summary>
/// Admin-facing contract for the plugin's settings page: builds the model shown and persists the
/// posted one.
/// </summary>
public interface IPPLConfigureService
{
    /// <summary>
    /// Prepare plugin configuration model
    /// </summary>
    /// <returns>Plugin configuration model</returns>
    Task<ConfigurationModel> PrepareConfigurationModelAsync();

    /// <summary>
    /// Save configuration
    /// </summary>
    /// <param name="model">Plugin configuration model</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task SaveConfigurationAsync(ConfigurationModel model);
}
