namespace Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure;

/// <summary>
/// Represents constants that used for plugin
/// </summary>
public class ShippingDeadlineDefaults
{
    /// <summary>
    /// Gets a plugin system name
    /// </summary>
    public static string PluginSystemName => System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

    /// <summary>
    /// Gets a path to the plugin
    /// </summary>
    public static string PluginPath => $"/Plugins/{PluginSystemName}";
}
