using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure.Settings;

/// <summary>
/// Represents plugin settings
/// </summary>
public class XMLFeedsSettings : ISettings
{
    #region Properties

    /// <summary>
    /// Get or set a value indicating whether export is enabled
    /// </summary>
    public bool EnableFeed { get; set; }

    /// <summary>
    /// Get or set a value indicating feed address url
    /// </summary>
    public string FeedAddress { get; set; }
    
    /// <summary>
    /// Get or set a value indicating feed language
    /// </summary>
    public string FeedLanguage { get; set; }
    
    /// <summary>
    /// Get or set a value indicating feed currency
    /// </summary>
    public string FeedCurrency { get; set; }

    #endregion
}
