/*
 * Supplies the plugin's fixed names: its system name taken from the running assembly, database
 * object names formed by joining a shared data-object prefix to a "_PL_" entity suffix, a
 * localization resource system name, an admin menu label and the base path of its Razor views.
 */
using System.Reflection;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Widgets.PriceList;

/// <summary>
/// Central names for this plugin; the table names all share
/// FendaliaNopDefaults.FendaliaDataObjectPrefix so its data objects stay grouped under one prefix.
/// </summary>
public class PriceListDefaults
{
    /// <summary>
    /// Read on every access from the assembly that contains this code, so it follows that
    /// assembly's name.
    /// </summary>
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

    /// <summary>
    /// Every table name is the shared prefix plus "_PL_" plus the entity; for a prefix P this gives
    /// P_PL_PriceLevel.
    /// </summary>
    public static string PriceLevelCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceLevel";

    public static string PriceLevelCustomerMappingCustomName =>
        FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceLevelCustomerMapping";

    public static string PriceLevelListMappingOptionCustomName =>
        FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceLevelPriceListMapping";

    public static string PriceLevelPriceListPriceMappingCustomName =>
        FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceLevelPriceListPriceMapping";


    public static string PriceListCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceList";

    public static string PriceListCustomerMappingCustomName =>
        FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceListCustomerMapping";

    public static string PriceListPriceCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceListPrice";


    public static string PriceListSystemName => "Plugins.Fendalia.Plugin.Widgets.PriceList";

    public static string FENDALIAMenuName => "FENDALIA";

    /// <summary>
    /// Unlike the getters above, this is a settable static field that is assigned once when the
    /// type initialises.
    /// </summary>
    public static string PriceListViewPath = "~/Plugins/Fendalia.Plugin.Widgets.PriceList/Views/";
}
