/*
 * Holds per-store feed options loaded through the setting service: an on/off switch, URL prefix,
 * language code and currency string.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.XMLFeeds;

public class XMLFeedsSettings :  ISettings
{
    public bool EnableFeed { get; set; }
    public string FeedAddress { get; set; }
    public string FeedLanguage { get; set; }
    public string FeedCurrency { get; set; }
}
