/*
 * Turns the wildcard part of a feed URL into a FeedRequestResult.
 */
using Fendalia.Plugin.Misc.XMLFeeds.Models;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services;

public interface IGeneralFeedRoutingService
{
    Task<FeedRequestResult> ResolveFeedRequestAsync(string path);
}
