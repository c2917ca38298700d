using System.Reflection;

namespace Fendalia.Plugin.Misc.ImportShoptet;

/// <summary>
/// System name comes from the assembly name, so renaming the assembly changes the name the menu
/// consumer reports.
/// </summary>
public class ImportShoptetDefaults
{
    /// <summary>
    /// Gets the plugin system name
    /// </summary>
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

    /// <summary>
    /// Gets the plugin path
    /// </summary>
    public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.ImportShoptet/";
}
