/*
 * Builds the feed XML; the controller answers 404 when it is empty.
 */
namespace Fendalia.Plugin.Misc.XMLFeeds.Services;

public interface IGeneralFeedService
{
    Task<string> GenerateFeedXmlAsync();
}
