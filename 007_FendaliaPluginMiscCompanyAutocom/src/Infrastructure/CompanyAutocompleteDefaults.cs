using System.Reflection;

namespace Fendalia.Plugin.Misc.CompanyAutocomplete.Infrastructure
{
    /// <summary>
    /// Represents plugin constants
    /// </summary>
    public class CompanyAutocompleteDefaults
    {
        /// <summary>
        /// Gets the plugin system name
        /// </summary>
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Gets the path to the plugin directory, relative to the root of the NopCommerce installation
        /// </summary>
        public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.CompanyAutocomplete/";

    }
}
