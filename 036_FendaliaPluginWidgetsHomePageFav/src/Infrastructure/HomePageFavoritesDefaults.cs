/*
 * Holds the plugin's system name, taken from the executing assembly's name, its menu key and its
 * plugin URL path.
 */
using Nop.Web.Framework.Menu;
using System.Reflection;

namespace Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure;
public class HomePageFavoritesDefaults
{
    public static string PluginSystemName { get { return Assembly.GetExecutingAssembly().GetName().Name; } }
    public static string HPFAdminMenuItemSystemName { get { return "HomePageFavorites"; } }

    /// <summary>
    /// Computed once, e.g. assembly "X" gives "/Plugins/X".
    /// </summary>
    public static string PluginPath = "/Plugins/" + PluginSystemName;
}
