/*
 * Holds the shared constants: the plugin system name taken from the executing assembly, a plugin
 * path built on it, custom data-object names built on a shared prefix, and the fixed endpoints for
 * tracking, the checkout widget, the SOAP and REST APIs and the pickup-point feed.
 */
using System.Reflection;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Shipping.Packeta;

public class PacketaDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name!;
    /// <summary>
    /// This is a static field, not a computed property, so the path is built once, when the type is
    /// first used.
    /// </summary>
    public static string PluginPath = $"/Plugins/{PluginSystemName}";
    public static string PacketaShipmentCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_PacketaShipment";
    public static string PacketaShipmentEventCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_PacketaShipmentEvent";
    public static string PacketaShippingOptionCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_PacketaShippingOption";

    public static string PacketaAdminMenuItemSystemName => "Packeta";
    public static string PacketaTrackingUrl => "https://tracking.packeta.com/cz/?id=";
    public static string PacketaWidgetUrl => "https://widget.packeta.com/v6/www/js/library.js";
    public static string PacketaApiUrl => "https://www.zasilkovna.cz/api/soap";
    public static string PacketaRestXmlUrl => "https://www.zasilkovna.cz/api/rest";
    /// <summary>
    /// The {0} slot must be filled before the template is requested, and the country filter is
    /// fixed inside the template.
    /// </summary>
    public static string PacketaBranchesFeedUrlTemplate => "https://pickup-point.api.packeta.com/v5/{0}/branch/json?country=cz";
}
