using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.ImportShoptet.Presentation.Models;

/// <summary>
/// Represents a ShoptetPlugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the value of used store scope configuration
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    #endregion
}
