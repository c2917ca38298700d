/*
 * Holds the plugin's fixed values: the system name, taken from the running assembly's name, and
 * the virtual path used to locate its views.
 */
using System.Reflection;

namespace Fendalia.Plugin.Misc.SendGrid.Infrastructure;

public class SendGridDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.SendGrid/";
}
