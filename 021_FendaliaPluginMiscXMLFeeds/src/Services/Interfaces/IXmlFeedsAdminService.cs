/*
 * Contract for admin configuration: builds the configuration model and saves settings submitted
 * through that model.
 */
using Fendalia.Plugin.Misc.XMLFeeds.Presentation.Models;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services.Interfaces;

public interface IXmlFeedsAdminService
{
    Task<ConfigurationModel> PrepareConfigurationModelAsync();
    Task SaveSettingsAsync(ConfigurationModel model);
}
