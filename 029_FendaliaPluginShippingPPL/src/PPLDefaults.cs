/*
 * Holds fixed names and paths for the PPL shipping plugin, built from the running assembly's name
 * and a shared data object prefix.
 */
using System.Reflection;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Shipping.PPL;

public class PPLDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name!;
    public static string PPLShipmentCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PPLShipment";
    public static string PPLShipmentEventCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PPLShipmentEvent";
    public static string PPLShippingOptionCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PPLShippingOption";
    public static string PPLAdminMenuItemSystemName => "PPL";
    /// <summary>
    /// The value ends with the query parameter name, so a shipment identifier can be appended to it
    /// directly.
    /// </summary>
    public static string PPLTrackingUrl => "https://www.ppl.cz/vyhledat-zasilku?shipmentId=";
    /// <summary>
    /// A static field, not a property, so the path is built once when the type is first used.
    /// </summary>
    public static string PluginPath = $"/Plugins/{PluginSystemName}";
}
