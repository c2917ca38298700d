/*
 * Shared constants for the plugin: its system name, file path, scheduled task identity and generic
 * attribute keys, plus the Czech display texts paired with the stored values used in admin
 * selections.
 */
using System.Reflection;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;

public class ZboziCzXMLFeedDefaults
{
    /// <summary>
    /// Gets the system name of the plugin
    /// </summary>
    public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
    public static string PluginPath => "/Plugins/Fendalia.Plugin.Misc.ZboziCzXMLFeed/";
    /// <summary>
    /// Must equal the full name of ZboziCzScheduledTask, because the plugin finds, inserts and
    /// removes its scheduled task by this string.
    /// </summary>
    public static string ZboziCzXMLFeedServiceType => "Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Tasks.ZboziCzScheduledTask";
    public static string ZboziCzXMLFeedServiceName => "Zbozi.cz - generate feed periodically";
    /// <summary>
    /// Serves both as the product admin form field name and as the product's generic attribute key;
    /// categories store the same choice under the key on the next line.
    /// </summary>
    public static string ZboziCzProductCategoryAttributeName  => "ZboziCzCategory";
    public static string ZboziCzCategoryCategoryAttributeName => "ZboziCzCategory_Category";
    public static string ZboziCzCategoryFeedUrl =>"https://www.zbozi.cz/static/categories.json";
    public static string EmptySelectText => "(Žádná)";
    public static string ConsentYesText => "Souhlas";
    public static string ConsentNoText => "Odmítnutí";
    public static string TrackingStandardText => "Standardní";
    public static string TrackingStandardValue => "Standard";
    public static string TrackingAdvancedText => "Pokročilý";
    public static string TrackingAdvancedValue => "Advanced";
    public static string DefaultCurrencyCode => "CZK";
    public static string DefaultLanguageText => "Čeština";
    public static string DefaultLanguageCode => "cs";
    public static string ProductNameSourceText=> "Produkt: Název produktu";
    public static string ProductNameSourceValue=> "product_name";
    public static string SpecificationAttributePrefixText=> "Specifikační atribut: ";
    public static string SpecificationAttributeValuePrefix=>"spec_attr_";
}
