using System.Reflection;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure;

public class PPLDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    /// <summary>
    /// A static field, so it is computed once from the assembly name; with an assembly named X it
    /// is "/Plugins/X", and view paths get "~" in front of it.
    /// </summary>
    public static string PluginPath = "/Plugins/" + PluginSystemName;
    public static string PPLShipmentCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PPLShipment";
    public static string PPLShipmentEventCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PPLShipmentEvent";
    public static string PPLShippingOptionCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PPLShippingOption";
    public static string PPLAdminMenuItemSystemName => "PPL";
    /// <summary>
    /// The carrier name used in log entries and admin notifications.
    /// </summary>
    public static string ShippingMethodName => "PPL";
    /// <summary>
    /// The shop's home currency, taken for a shipment that names none.
    /// </summary>
    public static string CzkCurrency => "CZK";
    /// <summary>
    /// The tracking number is appended directly, so this must end with the query parameter name and
    /// "=".
    /// </summary>
    public static string PPLTrackingUrl => "https://www.ppl.cz/vyhledat-zasilku?shipmentId=";
}
