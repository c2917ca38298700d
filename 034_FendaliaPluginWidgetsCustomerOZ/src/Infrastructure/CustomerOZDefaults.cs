/*
 * Holds the plugin's path and the custom table names of its two entities, each built by putting
 * the shared data object prefix in front of the entity name.
 */
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure;

public class CustomerOZDefaults
{
    /// <summary>
    /// Gets the plugin path
    /// </summary>
    public static string PluginPath => "/Plugins/Fendalia.Plugin.Widgets.CustomerOZ/";
    public static string SalesRepresentativeCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_SalesRepresentative";
    public static string SalesRepresentativeCustomerMappingCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_SalesRepresentativeCustomerMapping";

}
