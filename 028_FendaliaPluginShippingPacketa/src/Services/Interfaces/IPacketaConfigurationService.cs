/*
 * Backs the plugin settings page by building the configuration model, saving an edited one, and
 * testing the API connection.
 */
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Nop.Core.Domain.Shipping;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Interfaces
{
    public interface IPacketaConfigurationService
    {
        Task<ConfigurationModel> PrepareConfigurationModelAsync();
        Task SaveConfigurationAsync(ConfigurationModel model);
        Task<TestConnectionResult> TestConnectionAsync();
    }
}
