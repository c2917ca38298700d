using System.Reflection;

namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure;

/// <summary>
/// Paths and names the plugin uses to locate its own views and identify itself.
/// </summary>
public class AIDescriptionGeneratorDefaults
{
    /// <summary>
    /// Plugin system name
    /// </summary>
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

    /// <summary>
    /// Plugin path
    /// </summary>
    public static string PluginPath => $"/Plugins/Fendalia.Plugin.Widgets.AIDescriptionGenerator/";
}
