/*
 * Outcome of resolving a feed path: validity flag, store id, settings.
 */
namespace Fendalia.Plugin.Misc.XMLFeeds.Models;

public class FeedRequestResult
{
    public bool IsValid { get; set; }
    public int StoreId { get; set; }
    public XMLFeedsSettings Settings { get; set; }
}
