using System.Reflection;

namespace Fendalia.Plugin.Misc.SendGrid
{
    /// <summary>
    /// Plugin-wide constants; the path must match the folder the plugin is deployed into, or the
    /// configuration view will not be found.
    /// </summary>
    public class SendGridDefaults
    {
        /// <summary>
        /// Gets a plugin system name
        /// </summary>
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
        
        /// <summary>
        /// Gets a path to the plugin directory
        /// </summary>
        public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.SendGrid/";
    }
}
