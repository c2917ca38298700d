/*
 * Central constants for the plugin: its system name and path, database table names for its
 * entities, an admin menu label and the folder that holds its price list views. Every table name
 * joins the shared FendaliaDataObjectPrefix with a fixed suffix, so changing that prefix renames
 * all of them together. DataObjectNameCompatibility maps two entity types to names defined here.
 */
using Fendalia.Nop.Utils;
using System.Reflection;

namespace Fendalia.Plugin.Widgets.DataSynchronization
{
    public class DataSynchronizationDefaults
    {
        /// <summary>
        /// System name of the widget.
        /// </summary>
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Gets a path to the plugin
        /// </summary>
        public static string PluginPath => $"/Plugins/{PluginSystemName}/";

        /// <summary>
        /// Each of these expression-bodied properties rebuilds its string on every read, as the
        /// prefix followed by a suffix that starts with an underscore.
        /// </summary>
        public static string StoreExtenderCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_StoreExtender";

        public static string CategoryExtenderCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_CategoryExtender";

        public static string ProductExtenderCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_ProductExtender";

        public static string ProductAttributeValueUnitBaseAmountCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_ProductAttributeValueUnitBaseAmount";

        public static string CustomerExtenderCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_CustomerExtender";

        public static string CustomerOzMappingCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_CustomerOzMapping";

        public static string OrderExtenderCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_OrderExtender";


        /*PriceList*/
        public static string PriceLevelCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceLevel";
        public static string PriceLevelCustomerMappingCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceLevelCustomerMapping";
        public static string PriceLevelListMappingOptionCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceLevelPriceListMapping";
        public static string PriceLevelPriceListPriceMappingCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceLevelPriceListPriceMapping";

        /// <summary>
        /// The price list names, like the price level names above, put a _PL_ segment between the
        /// prefix and the entity name.
        /// </summary>
        public static string PriceListCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceList";
        public static string PriceListCustomerMappingCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceListCustomerMapping";
        public static string PriceListPriceCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_PL_PriceListPrice";



        public static string FENDALIAMenuName => "FENDALIA";

        /// <summary>
        /// A static field rather than a property, and the plugin folder is written out instead of
        /// built from PluginSystemName, so a renamed assembly would not change it;
        /// PriceListViewComponent appends a .cshtml file name to it.
        /// </summary>
        public static string PriceListViewPath = "~/Plugins/Fendalia.Plugin.Widgets.DataSynchronization/SynchronizationPriceLists/Views/";
    }
}
