using Nop.Core.Configuration;

namespace Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure.Settings;

/// <summary>
/// Represents HomePageFavorites plugin settings
/// </summary>
public class HomePageFavoritesSettings : ISettings
{
    #region Properties

    /// <summary>
    /// Off by default, so the widget renders nothing until enabled.
    /// </summary>
    public bool Enabled { get; set; }
    #endregion
}
