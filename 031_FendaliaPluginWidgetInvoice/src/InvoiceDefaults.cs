/*
 * Supplies shared names: the system name taken from the executing assembly, a plugin path built
 * from it, and prefixed invoice entity names.
 */
using System.Reflection;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Widget.Invoice;

public class InvoiceDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    /// <summary>
    /// A field, not a property, so it is computed once when the type initializes.
    /// </summary>
    public static string PluginPath = "/Plugins/" + PluginSystemName;
    public static string InvoiceCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_InvoiceEntity";
    public static string InvoiceItemCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_InvoiceItemEntity";
    public static string InvoiceAdminMenuItemSystemName => "Invoice";
}
