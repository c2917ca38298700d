/*
 * Holds names shared across the plugin: the system name taken from the assembly name, the plugin
 * folder path, the two prefixed table names and the admin controller name used by the menu entry.
 */
namespace Fendalia.Plugin.Widget.Invoice.Infrastructure
{
    using System.Reflection;
    using Fendalia.Nop.Utils;
    public class InvoiceDefaults
    {
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
        public static string PluginPath = "/Plugins/" + PluginSystemName;

        public static string InvoiceCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_InvoiceEntity";
        public static string InvoiceItemCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_InvoiceItemEntity";

        public static string InvoiceAdminMenuItemSystemName => "Invoice";
    }
}
