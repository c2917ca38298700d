using System.Reflection;

namespace Fendalia.Plugin.Misc.ImportShoptet.Infrastructure;

/// <summary>
/// Shared constants; PluginPath must match the folder used in the Configure view path.
/// </summary>
public class ImportShoptetDefaults
{
    /// <summary>
    /// Plugin system name
    /// </summary>
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

    /// <summary>
    /// Plugin's relative path
    /// </summary>
    public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.ImportShoptet/";
}
