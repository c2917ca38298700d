using System.Reflection;

namespace Fendalia.Plugin.Widgets.AIImageGenerator.Infrastructure
{
    /// <summary>
    /// Plugin name and path shared by the controller and the menu consumer.
    /// </summary>
    public class AIImageGenereatorDefaults
    {
        /// <summary>
        /// Gets the plugin system name
        /// </summary>
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    
        /// <summary>
        /// Gets plugin path
        /// </summary>
        public static string PluginPath => "/Plugins/Fendalia.Plugin.Widgets.AIImageGenerator/";
    }
}
