using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.ImportShoptet.Models;

/// <summary>
/// Represents Plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// Store scope id shown by the configuration view; zero means all stores.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }
}
