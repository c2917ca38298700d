using System.Reflection;
using Nop.Core.Caching;


namespace Fendalia.Plugin.Payments.Comgate
{
    public class ComgateDefaults
    {
        /// <summary>
        /// Gets a plugin system name
        /// </summary>
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Gets the path for the plugin
        /// </summary>
        public static string PluginPath => "/Plugins/Fendalia.Plugin.Payments.Comgate/";


        /// <summary>
        /// The Comgate tasker service's type
        /// </summary>
        public static string ComgateServiceType => "Fendalia.Plugin.Payments.Comgate.Services.ComgateTask";

        /// <summary>
        /// The Comgate tasker service's name
        /// </summary>
        public static string ComgateServiceName => "Comgate scheduled task";
    }
}
