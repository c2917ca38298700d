/*
 * Holds constants shared across the plugin: the static content path, the schedule-task type and
 * name used at install and uninstall, and the plugin's system name.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Models;
using Nest;
using System.Reflection;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure
{
     public static class ElasticFulltextSearchDefaults
     {
          public const string PluginPath = "/Plugins/Fendalia.Plugin.Misc.ElasticFulltextSearch";
          public const string ElasticReindexTaskType = "Fendalia.Plugin.Misc.ElasticFulltextSearch.Tasks.ElasticIndexScheduledTask";
          public const string ElasticReindexTaskName = "Elastic Full Reindex";

          /// <summary>
          /// Read from the running assembly's name each time the property is accessed.
          /// </summary>
          public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

     }
}
