/*
 * Holds constant strings the plugin shares: the scheduled task's type and display name, two
 * attribute key names, and the address of Heureka's category export.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Components;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed
{
    public class HeurekaXMLFeedDefaults
    {
        /// <summary>
        /// Read from the running assembly at run time, so the value follows the assembly name
        /// instead of a fixed string.
        /// </summary>
        public static string PluginSystemName => System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        public static string HeurekaXMLFeedServiceType
        {
            get
            {
                // Equals the full name of HeurekaScheduledTask; RegisterScheduledTasks looks the
                // task up by this value before inserting one.
                return "Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.HeurekaScheduledTask";
            }
        }
        public static string HeurekaXMLFeedServiceName
        {
            get
            {
                return "Heureka - generate feed periodically";
            }
        }
        public static string HeurekaProductCategoryAttributeName
        {
            get
            {
                return "HeurekaCategory";
            }
        }

        public static string HeurekaCategoryCategoryAttributeName
        {
            get
            {
                return "HeurekaCategory_Category";
            }
        }

        /// <summary>
        /// The XML that HeurekaCategoryService downloads.
        /// </summary>
        public static string HeurekaCategoryFeedUrl
        {
            get { return "https://www.heureka.cz/direct/xml-export/shops/heureka-sekce.xml"; }
        }
    }
}
