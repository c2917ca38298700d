/*
 * Contract for asynchronously producing the general feed as XML text.
 */
namespace Fendalia.Plugin.Misc.XMLFeeds.Services.Interfaces;

public interface IGeneralFeedService
{
    Task<string> GenerateFeedXmlAsync();
}
