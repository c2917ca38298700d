/*
 * Feed options stored through nopCommerce's setting service. They are saved with defaults at
 * install and edited per store scope by XmlFeedsAdminService.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.XMLFeeds.Infrastructure.Settings;

/// <summary>
/// Represents settings
/// </summary>
public class XMLFeedsSettings : ISettings
{
    public bool EnableFeed { get; set; }
    public string FeedAddress { get; set; }
    public string FeedLanguage { get; set; }
    public string FeedCurrency { get; set; }
}
