/*
 * Derives the plugin name from the running assembly and builds its /Plugins/ folder path.
 */
using System.Reflection;

namespace Fendalia.Plugin.Misc.GeneralExport;

public class GeneralExportDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    public static string PluginPath => "/Plugins/" + PluginSystemName + "/";
}
