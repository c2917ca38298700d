/*
 * Holds shared values for the invoice plugin: its system name, read from the assembly that
 * contains this code, its path under /Plugins/, and custom data object names built on a shared
 * prefix.
 */
using System.Reflection;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Misc.Invoice
{
    public class InvoiceDefaults
    {
        /// <summary>
        /// Gets the plugin system name
        /// </summary>
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Unlike the properties around it, this field is computed once, on first use of the class,
        /// and the value is then reused.
        /// </summary>
        public static string PluginPath = "/Plugins/" + PluginSystemName;

        public static string InvoiceCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_Invoice";

        public static string InvoiceItemCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_InvoiceItem";

        public static string InvoiceAdminMenuItemSystemName => "Invoice";
    }
}
