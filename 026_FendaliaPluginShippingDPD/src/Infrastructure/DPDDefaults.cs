/*
 * Holds the fixed names, paths and endpoints the DPD plugin shares. The plugin system name comes
 * from the running assembly's name. The custom data object names are built from a shared prefix.
 * The tracking, pickup-point and geo API URLs and the label print type are fixed strings.
 */
using Fendalia.Nop.Utils;
using System.Reflection;
namespace Fendalia.Plugin.Shipping.DPD.Infrastructure;

public class DPDDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

    /// <summary>
    /// This is a field, so it is set once from the assembly name; the expression-bodied members
    /// around it are recomputed on every read.
    /// </summary>
    public static string PluginPath = $"/Plugins/{PluginSystemName}";

    public static string DPDShipmentCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_DPDShipment";


    public static string DPDShipmentEventCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_DPDShipmentEvent";

    public static string DPDShippingOptionCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_DPDShippingOption";

    public static string DPDAdminMenuItemSystemName => "DPD";

    /// <summary>
    /// Prefix of the log and notification messages.
    /// </summary>
    public static string DPD => "DPD";

    /// <summary>
    /// DPDShipmentTracker appends the tracking number directly to this value, so it has to keep its
    /// trailing slash.
    /// </summary>
    public static string DPDTrackingUrl => "https://tracking.dpd.de/status/cs_CZ/parcel/";

    public static string PickupPointDetailBaseUrl = "https://pickup.dpd.cz/api/GetParcelShopById";

    public static string DPDGeoApiDefaultUrl => "https://geoapi.dpd.cz/v1";

    public static string Print_Type => "PDF";
}
