/*
 * Carries the configuration form: the store scope it was rendered for, the Enabled value and
 * whether that value applies to the selected store only.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.HomePageFavorites.Presentation.Models;

/// <summary>
/// Represents the HomePageFavorites plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Properties

    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Widgets.HomePageFavorites.Fields.Enabled")]
    public bool Enabled { get; set; }
    /// <summary>
    /// Posted back and passed to the save call to decide whether Enabled is stored per store.
    /// </summary>
    public bool Enabled_OverrideForStore { get; set; }

    #endregion
}
