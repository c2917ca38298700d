/*
 * Maps a request path asynchronously to a feed request result.
 */
using Fendalia.Plugin.Misc.XMLFeeds.Presentation.Models;

namespace Fendalia.Plugin.Misc.XMLFeeds.Services.Interfaces;

public interface IGeneralFeedRoutingService
{
    Task<FeedRequestResult> ResolveFeedRequestAsync(string path);
}
