using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.GeneralExport.Services
{
    /// <summary>
    /// Registered as scoped in GeneralExportStartup; the feed controller builds its response from
    /// the string this returns.
    /// </summary>
    public interface IGeneralFeedService
    {
        /// <summary>
        /// Generates the complete XML string for the product feed
        /// </summary>
        Task<string> GenerateFeedXmlAsync();
    }
}
