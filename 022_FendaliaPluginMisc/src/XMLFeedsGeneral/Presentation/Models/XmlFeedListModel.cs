namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Presentation.Models;

/// <summary>
/// Represents the list of all XML feeds
/// </summary>
public class XmlFeedListModel
{
    /// <summary>
    /// Empty when no feeds exist, so the view can render an empty list.
    /// </summary>
    public IList<XmlFeedListItemModel> Feeds { get; set; } = new List<XmlFeedListItemModel>();
}
