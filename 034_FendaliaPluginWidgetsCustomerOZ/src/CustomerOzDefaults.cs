/*
 * Holds string constants: the plugin's virtual path, which the components and the controller use
 * to build view paths, and two names formed from FendaliaDataObjectPrefix.
 */
namespace Fendalia.Plugin.Widgets.CustomerOZ
{
    /// <summary>
    /// Represents plugin constants
    /// </summary>
    public class CustomerOZDefaults
    {
        /// <summary>
        /// Gets the plugin path
        /// </summary>
        public static string PluginPath => "/Plugins/Fendalia.Plugin.Widgets.CustomerOZ/";

        /// <summary>
        /// Expression-bodied, so the name is rebuilt from the shared prefix on every read.
        /// </summary>
        public static string SalesRepresentativeCustomName => Fendalia.Nop.Utils.FendaliaNopDefaults.FendaliaDataObjectPrefix + "_SalesRepresentative";

        public static string SalesRepresentativeCustomerMappingCustomName => Fendalia.Nop.Utils.FendaliaNopDefaults.FendaliaDataObjectPrefix + "_SalesRepresentativeCustomerMapping";
    }
}
