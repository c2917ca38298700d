/*
 * Holds the plugin's shared system name, URL paths and warehouse attribute keys, with the name
 * read from the executing assembly's name.
 */
using System.Reflection;

namespace Fendalia.Nop.Shipping;

public static class FendaliaShippingDefaults
{
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    public static string PluginPath = "/FENDALIA.Support/" + PluginSystemName;
    public const string WarehouseAttributeKey_PacketaAddressId = "Fendalia.Packeta.PacketaAddressId";
    public const string WarehouseAttributeKey_DefaultWarehouse = "Fendalia.Shipping.DefaultWarehouse";
    /// <summary>
    /// This relies on PluginPath being declared above it, because static field initializers run in
    /// textual order.
    /// </summary>
    public static string FendaliaShippingJsPath = $"{PluginPath}/Script/fendalia-shipping.js";
}
