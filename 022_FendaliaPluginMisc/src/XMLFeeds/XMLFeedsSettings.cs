/*
 * Per-store feed options: an on/off switch, an address prefix, a language code and a currency.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.XMLFeeds;

public class XMLFeedsSettings : ISettings
{
    public bool EnableFeed { get; set; }
    public string FeedAddress { get; set; }
    public string FeedLanguage { get; set; }
    public string FeedCurrency { get; set; }
}
