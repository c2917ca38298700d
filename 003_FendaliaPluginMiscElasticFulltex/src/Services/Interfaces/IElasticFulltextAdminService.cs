/*
 * Admin-side contract: load and save the configuration, and create the index with a full reindex,
 * reporting a success flag plus a message.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Models;
using System.Threading.Tasks;


namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Interfaces
{
    public interface IElasticFulltextAdminService
    {
        Task<ConfigurationModel> PrepareModelAsync();
        Task SaveSettingsAsync(ConfigurationModel model);
        Task<(bool success, string message)> CreateAndIndexAsync();
    }
}
