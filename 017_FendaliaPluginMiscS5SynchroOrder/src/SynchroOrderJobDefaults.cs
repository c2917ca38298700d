using Fendalia.Nop.Utils;
using System.Reflection;

namespace Fendalia.Plugin.Misc.S5SynchroOrder
{
    /// <summary>
    /// Represents plugin constants
    /// </summary>
    public class SynchroOrderJobDefaults
    {
        #region Plugin

        /// <summary>
        /// Gets a plugin system name
        /// </summary>
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Gets a plugin path
        /// </summary>
        public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.S5SynchroOrder/";
        #endregion
        /// <summary>
        /// The name is built from a shared prefix, so it changes whenever that prefix changes.
        /// </summary>
        public static string OrderExtenderCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_OrderExtender";
    }
}
