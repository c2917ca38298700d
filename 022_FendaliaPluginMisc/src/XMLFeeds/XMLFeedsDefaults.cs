using System.Reflection;

namespace Fendalia.Plugin.Misc.XMLFeeds;

/// <summary>
/// Plugin path here is a fixed literal, unlike PluginSystemName, which comes from the assembly.
/// </summary>
public class XMLFeedsDefaults
{
    // System name for plugin
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

    // Plugin path
    public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.XMLFeeds/";
}
