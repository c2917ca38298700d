/*
 * Holds fixed names and service addresses used across the DPD plugin.
 */
using System.Reflection;

namespace Fendalia.Plugin.Shipping.DPD;
public class DPDDefaults
{
    /// <summary>
    /// Taken from the executing assembly's name, so it follows whatever the plugin assembly is
    /// called.
    /// </summary>
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    /// <summary>
    /// A static field, so it is built once from PluginSystemName when the class is first used.
    /// </summary>
    public static string PluginPath = $"/Plugins/{PluginSystemName}";

    /// <summary>
    /// The custom data object names share the common Fendalia data object prefix.
    /// </summary>
    public static string DPDShipmentCustomName => Nop.Utils.FendaliaNopDefaults.FendaliaDataObjectPrefix + "_DPDShipment";
    public static string DPDShipmentEventCustomName => Nop.Utils.FendaliaNopDefaults.FendaliaDataObjectPrefix + "_DPDShipmentEvent";

    public static string DPDShippingOptionCustomName => Nop.Utils.FendaliaNopDefaults.FendaliaDataObjectPrefix + "_DPDShippingOption";

    public static string DPDAdminMenuItemSystemName => "DPD";
    public static string DPDTrackingUrl => "https://tracking.dpd.de/status/cs_CZ/parcel/";

    public static string DPDGeoApiDefaultUrl => "https://geoapi.dpd.cz/v1";
}
