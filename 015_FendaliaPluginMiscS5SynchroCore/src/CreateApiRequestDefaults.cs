/*
 * Supplies the plugin's system name, taken from the name of the assembly holding this code, and
 * its fixed plugin folder path.
 */
using System.Reflection;

namespace Fendalia.Plugin.Misc.S5SynchroCore
{
    public class CreateApiRequestDefaults
    {
		public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
		public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.S5SynchroCore/";
	}
}
