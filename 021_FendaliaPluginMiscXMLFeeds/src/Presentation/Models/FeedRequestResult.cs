/*
 * Outcome of resolving a feed request. GeneralFeedController reads only IsValid and returns 404
 * when it is false.
 */
using Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.Settings;

namespace Fendalia.Plugin.Misc.XMLFeeds.Presentation.Models
{
    public class FeedRequestResult
    {
        public bool IsValid { get; set; }
        public int StoreId { get; set; }
        public XMLFeedsSettings? Settings { get; set; }
    }
}
