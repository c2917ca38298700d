/*
 * Contract that loads plugin configuration into a model and saves an edited model.
 */
using Fendalia.Plugin.Shipping.Geis.Models;

namespace Fendalia.Plugin.Shipping.Geis.Interfaces
{
    public interface IGeisConfigureService
    {
        Task<ConfigurationModel> PrepareConfigurationModelAsync();

        Task SaveConfigurationAsync(ConfigurationModel model);
    }
}
