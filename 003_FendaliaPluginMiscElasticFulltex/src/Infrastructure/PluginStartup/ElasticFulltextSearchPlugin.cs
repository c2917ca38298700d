/*
 * Installs, updates and removes the plugin within the nopCommerce plugin lifecycle. Install saves
 * default settings with an index name derived from the current store, loads localization resources
 * and registers a daily reindex schedule task if none of that type exists. Update only refreshes
 * resources. Uninstall removes the task, the settings and the resources. Each override finishes by
 * calling the base implementation.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using System;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.PluginStartup
{
    public class ElasticFulltextSearchPlugin : BasePlugin, IMiscPlugin
    {

        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly IWebHelper _webHelper;
        private readonly IStoreContext _storeContext;
        private readonly ElasticUtilsService _elasticUtilsService;
        private readonly ILanguageService _languageService;
        private readonly IScheduleTaskService _scheduleTaskService;
        public ElasticFulltextSearchPlugin(ISettingService settingService,
            ILocalizationService localizationService,
            IWebHelper webHelper,
            IStoreContext storeContext,
            ElasticUtilsService elasticUtilsService,
            ILanguageService languageService,
            IScheduleTaskService scheduleTaskService)
        {
            _settingService = settingService;
            _localizationService = localizationService;
            _webHelper = webHelper;
            _storeContext = storeContext;
            _elasticUtilsService = elasticUtilsService;
            _languageService = languageService;
            _scheduleTaskService = scheduleTaskService;
        }

        public override async Task InstallAsync()
        {
            // When there is no current store, the fixed name "DefaultStore" is used, so the
            // index-name helper never receives null.
            var store = _storeContext.GetCurrentStore()?.Name ?? "DefaultStore";
            var safeIndexName = _elasticUtilsService.CreateSafeIndexName(store);

            // 1️⃣ Vytvoření výchozího nastavení pluginu
            var settings = new ElasticFulltextSearchSettings
            {
                SearchActive = false,
                ServerAddress = "000.000.00.00.0000",
                IndexedProductsCount = 0,
                IndexSize = 0,
                ConnectionsCount = "0",
                IndexName = safeIndexName,
            };
            // Only the listed properties are set and the rest keep their class defaults, such as
            // ResultLimit 20 and SearchType Fuzzy. This ServerAddress has no scheme, so it is not
            // an absolute URI and the client falls back to localhost:9200 until an admin changes
            // it.
            await _settingService.SaveSettingAsync(settings);

            // 2️⃣ Přidání lokalizačních zdrojů
            await LocalizationHelper.AddOrUpdateLocalizationAsync<ElasticFulltextSearchPlugin>(_localizationService, _languageService);
            
            // Looking the task up by type first keeps a reinstall from adding a second reindex
            // task.
            var existing = await _scheduleTaskService.GetTaskByTypeAsync(ElasticFulltextSearchDefaults.ElasticReindexTaskType);
            if (existing == null)
            {
                await _scheduleTaskService.InsertTaskAsync(new global::Nop.Core.Domain.ScheduleTasks.ScheduleTask
                {
                    // The task runs every 3600 * 24 = 86400 seconds and keeps being scheduled
                    // after a failed run because StopOnError is false.
                    Name = ElasticFulltextSearchDefaults.ElasticReindexTaskName,
                    Type = ElasticFulltextSearchDefaults.ElasticReindexTaskType,
                    Enabled = true,
                    Seconds = 3600 * 24, // 24 hours, you can adjust
                    StopOnError = false,
                    LastEnabledUtc = DateTime.UtcNow
                });
            }

            await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            // Re-adding resources on update lets new or changed keys take effect without a
            // reinstall.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<ElasticFulltextSearchPlugin>(_localizationService, _languageService);
            await base.UpdateAsync(currentVersion, targetVersion);
        }

        public override async Task UninstallAsync()
        {
            // The task is found by the same type string used at install, so both places must keep
            // using ElasticReindexTaskType.
            var existing = await _scheduleTaskService.GetTaskByTypeAsync(ElasticFulltextSearchDefaults.ElasticReindexTaskType);
            if (existing != null)
                await _scheduleTaskService.DeleteTaskAsync(existing);
            await _settingService.DeleteSettingAsync<ElasticFulltextSearchSettings>();
            // Resources are deleted by the "Plugins.Misc.ElasticFulltextSearch" key prefix, so
            // only keys under that prefix are removed.
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.ElasticFulltextSearch");

            await base.UninstallAsync();
        }

        /// <summary>
        /// Points to the Configure action of the admin-area ElasticFulltextSearchController,
        /// appended to the store location.
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // URL pro hlavní konfigurační stránku pluginu (ukáže se v Admin > Plugins)
            return _webHelper.GetStoreLocation() + "Admin/ElasticFulltextSearch/Configure";
        }
    }
}
