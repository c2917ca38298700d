using Fendalia.Plugin.Misc.XMLFeeds.Models;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services;

/// <summary>
/// Služba pro admin konfiguraci XML pluginu
/// </summary>
public interface IXmlFeedsAdminService
{
    /// <summary>
    /// Builds the form for the active store scope, including the generated feed links.
    /// </summary>
    Task<ConfigurationModel> PrepareConfigurationModelAsync();
    Task SaveSettingsAsync(ConfigurationModel model);
}
