/*
 * Takes the plugin system name from the executing assembly's name and builds the plugin's
 * /Plugins/ content path from it.
 */
using System.Reflection;
using Fendalia.Nop.MenuTemplate.Areas.Admin.Models.Menu;

namespace Fendalia.Plugin.Misc.XMLFeeds;

public class XMLFeedsDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    public static string PluginPath => $"/Plugins/{PluginSystemName}/";
}
