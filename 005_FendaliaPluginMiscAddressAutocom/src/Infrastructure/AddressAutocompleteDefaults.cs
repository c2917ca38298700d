using System.Reflection;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Infrastructure
{
    /// <summary>
    /// Represents constants of 'Address Autocomplete' plugin
    /// </summary>
    public class AddressAutocompleteDefaults
    {
        /// <summary>
        /// Gets the plugin system name
        /// </summary>
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Gets the path of plugin
        /// </summary>
        public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.AddressAutocomplete/";

    }
}
