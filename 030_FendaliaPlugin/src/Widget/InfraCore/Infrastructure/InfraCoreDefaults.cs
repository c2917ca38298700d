using System.Reflection;

namespace Fendalia.Plugin.Widget.InfraCore.Infrastructure;

/// <summary>
/// Represents plugin constants
/// </summary>
public class InfraCoreDefaults
{
    /// <summary>
    /// Gets plugin system name
    /// </summary>
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    /// <summary>
    /// Doubles as the admin controller name the menu entry links to.
    /// </summary>
    public static string InfraCoreAdminMenuItemSystemName => "InfraCore";
    /// <summary>
    /// Evaluated once when the type initializes, so an assembly named X gives "/Plugins/X".
    /// </summary>
    public static string PluginPath = $"/Plugins/{PluginSystemName}";
}
