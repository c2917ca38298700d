using Nop.Core;
using Nop.Core.Domain.Stores;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Core.Domain;

/// <summary>
/// Represents a feed record
/// </summary>
public class XMLFeed : BaseEntity, IStoreMappingSupported
{
    #region Properties

    /// <summary>
    /// Gets or sets the feed url (e.g. "google-feed")
    /// </summary>
    public string FeedUrl { get; set; } = string.Empty;
    
    /// <summary>
    /// Gets or sets the feed transformation
    /// </summary>
    public string XsltTransformation { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the feed is enabled
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets the language identifier
    /// </summary>
    public int LanguageId { get; set; }

    /// <summary>
    /// Gets or sets the currency identifier
    /// </summary>
    public int CurrencyId { get; set; }

    /// <summary>
    /// Gets or sets whether the feed is limited to stores
    /// </summary>
    public bool LimitedToStores { get; set; }

    #endregion
}
