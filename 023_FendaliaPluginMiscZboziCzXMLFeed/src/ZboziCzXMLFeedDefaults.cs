/*
 * Shared constant strings. The service type must equal ZboziCzScheduledTask's full name, because
 * RegisterScheduledTasks looks the task up by it. ZboziCzCategoryService reads the category URL
 * from here.
 */
namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed
{
    public class ZboziCzXMLFeedDefaults
    {
        public static string ZboziCzXMLFeedServiceType => "Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.ZboziCzScheduledTask";
        public static string ZboziCzXMLFeedServiceName => "Zbozi.cz - generate feed periodically";

        public static string ZboziCzProductCategoryAttributeName => "ZboziCzCategory";
        public static string ZboziCzCategoryCategoryAttributeName => "ZboziCzCategory_Category";

        public static string ZboziCzCategoryFeedUrl => "https://www.zbozi.cz/static/categories.json";
    }
}
