/*
 * Holds a single integer retargeting identifier.
 */
namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;
public class ZboziCzRetargetingModel
{
    public int RetargetingId { get; set; }
}
