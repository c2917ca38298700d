using System.Reflection;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure;

public class PacketaDefaults
{
    /// <summary>
    /// The system name is the plugin assembly's name, so renaming the assembly changes PluginPath
    /// and every view path built from it.
    /// </summary>
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name!;
    
    /// <summary>
    /// This is a static field set once at type load from PluginSystemName, unlike the properties
    /// around it, which are evaluated on every read.
    /// </summary>
    public static string PluginPath = $"/Plugins/{PluginSystemName}";
    
    /// <summary>
    /// Gets the custom name for the Packeta shipment entity in the database.
    /// </summary>
    public static string PacketaShipmentCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PacketaShipment";
    
    /// <summary>
    /// Gets the custom name for the Packeta shipment event entity in the database.
    /// </summary>
    public static string PacketaShipmentEventCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PacketaShipmentEvent";

    /// <summary>
    /// Gets the custom name for the Packeta shipping option entity in the database.
    /// </summary>
    public static string PacketaShippingOptionCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PacketaShippingOption";

    public static string PacketaAdminMenuItemSystemName => "Packeta";

    public static string PacketaTrackingUrl => "https://tracking.packeta.com/cz/?id=";

    public static string PacketaWidgetUrl => "https://widget.packeta.com/v6/www/js/library.js";

    public static string PacketaApiUrl => "https://www.zasilkovna.cz/api/soap";

    public static string PacketaRestXmlUrl => "https://www.zasilkovna.cz/api/rest";

    /// <summary>
    /// The placeholder {0} is filled with string.Format; the country query is fixed to cz in the
    /// template.
    /// </summary>
    public static string PacketaBranchesFeedUrlTemplate => "https://pickup-point.api.packeta.com/v5/{0}/branch/json?country=cz";
}
