/*
 * Holds the plugin's fixed strings. These include the system name, the plugin path, the scheduled
 * task's type and display name, and the keys the update consumers use both as form field names and
 * as generic attribute names. They also include the Heureka category feed URL, the admin display
 * texts and the widget position values.
 */
namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure;

public class HeurekaXMLFeedDefaults
{
    /// <summary>
    /// Taken from the name of the assembly containing this code, so it follows the built plugin
    /// assembly rather than a literal.
    /// </summary>
    public static string PluginSystemName => System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
    public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/";
    /// <summary>
    /// Must equal the full type name of HeurekaScheduledTask, because task registration looks the
    /// task up and stores it by this string.
    /// </summary>
    public static string HeurekaXMLFeedServiceType => "Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure.Tasks.HeurekaScheduledTask";
    public static string HeurekaXMLFeedServiceName => "Heureka - generate feed periodically";
    /// <summary>
    /// The product key and the category key below differ. The category consumer therefore reads
    /// HeurekaCategory_Category, while the product consumer reads HeurekaCategory.
    /// </summary>
    public static string HeurekaProductCategoryAttributeName => "HeurekaCategory";
    public static string HeurekaProductBazarAttributeName => "HeurekaProductBazar";
    public static string HeurekaProductDisableInFeedAttributeName => "HeurekaProductDisableInFeed";
    public static string HeurekaCategoryDisableInFeedAttributeName => "HeurekaCategoryDisableInFeed";
    public static string HeurekaCategoryCategoryAttributeName => "HeurekaCategory_Category";
    public static string HeurekaCategoryFeedUrl => "https://www.heureka.cz/direct/xml-export/shops/heureka-sekce.xml";

    public static string EmptySelectText =>"(Žádná)";
    public static string ConsentYesText => "Souhlas";
    public static string ConsentNoText => "Odmítnutí";

    public static string WidgetPositionLeftText => "Vlevo";
    public static string WidgetPositionRightText => "Vpravo";
    /// <summary>
    /// The lowercase values are what gets stored, and the texts above are only their display
    /// labels.
    /// </summary>
    public static string WidgetPositionLeftValue => "left";
    public static string WidgetPositionRightValue => "right";

}
