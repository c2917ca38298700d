/*
 * Holds the plugin's fixed names, paths and links. The data object names are built from the shared
 * prefix in FendaliaNopDefaults, so a change to that prefix renames all three.
 */
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Shipping.Geis;

public class GeisDefaults
{
   /// <summary>
   /// This is read from the assembly that holds this class, so renaming the assembly changes the
   /// system name and PluginPath.
   /// </summary>
   public static string PluginSystemName => System.Reflection.Assembly.GetExecutingAssembly().GetName().Name!;

    /// <summary>
    /// Unlike the other members, this is a field, so it is computed once when the class is first
    /// used.
    /// </summary>
    public static string PluginPath = $"/Plugins/{PluginSystemName}";
    public static string GeisShipmentCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_GeisShipment";
    public static string GeisShipmentEventCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_GeisShipmentEvent";
    public static string GeisShippingOptionCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_GeisShippingOption";
    public static string GeisAdminMenuItemSystemName => "Geis";
    /// <summary>
    /// Ends with an open query parameter, so a value appended to it completes the link.
    /// </summary>
    public static string GeisTrackingUrl => "https://www.geis-group.cz/cs/sledovani-zasilky?p=";
}
