/*
 * Holds the plugin's admin route path and takes the plugin's system name from the running
 * assembly's name.
 */
using System.Reflection;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch;

public static class ElasticFulltextSearchDefaults
{
    public const string PluginPath = "/Plugins/Fendalia.Plugin.Misc.ElasticFulltextSearch";

    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
}
