/*
 * Runs one category synchronization pass from an incoming envelope of ERP category records.
 * Execute checks the plugin setting and the list, then calls ProcessSegments inside a try block,
 * so any failure is logged to both the file log and the nopCommerce log instead of propagating.
 * ProcessSegments deduplicates the records and runs the update, insert and delete processors
 * concurrently. Only after all three finish does it rebuild category-to-store mappings, joining
 * the envelope's store IDs and category ERP IDs through the extender tables. The string it returns
 * becomes the summary that Execute logs.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Helpers;
using Nop.Services.Logging;
using Fendalia.Nop.Utils.Logging;
using Nop.Core.Domain.Customers;
using System.Diagnostics;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs;
using Nop.Services.Catalog;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Nop.Services.Stores;
using Nop.Data;
using System.Collections.Generic;
using System.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Implementations
{
    public class SynchroSegmentJobService : ISynchroSegmentJobService
    {
        private readonly SegmentInsertProcessor _inserter;
        private readonly SegmentUpdateProcessor _updator;
        private readonly SegmentDeleteProcessor _deletor;     
        private readonly ILogger _nopLogger; // Добавляем ILogger
        /// <summary>
        /// File logger writing to the "SynchroSegmentJobLog" log; it is created in the constructor
        /// rather than injected, so each service instance gets its own helper.
        /// </summary>
        private readonly StaticLoggerHelper _logger;
        private readonly ISettingService _settingService;

        private readonly IRepository<StoreExtender> _storeExtendersRepository;
        private readonly IRepository<CategoryExtender> _categoryExtendersRepository;
        private readonly ICategoryService _categoryService;
        private readonly IStoreService _storeService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IStoreMappingDelete _storeMappingDelete;

        public SynchroSegmentJobService(
            SegmentInsertProcessor inserter,
            SegmentUpdateProcessor updator,
            SegmentDeleteProcessor deletor,
            ILogger nopLogger,
            IStoreMappingService storeMappingService,
            IRepository<StoreExtender> storeExtenderspository,
            IRepository<CategoryExtender> categoryExtendersRepository,
            IStoreService storeService,
            ICategoryService categoryService,
            IStoreMappingDelete storeMappingDelete,
            ISettingService settingService)
        {
            _inserter = inserter;
            _updator = updator;
            _deletor = deletor;
            _nopLogger = nopLogger;
            _settingService = settingService;
            _storeMappingService = storeMappingService;
            _storeExtendersRepository = storeExtenderspository;
            _categoryService = categoryService;
            _categoryExtendersRepository = categoryExtendersRepository;
            _storeService = storeService;
            _storeMappingDelete = storeMappingDelete;
            _logger = new StaticLoggerHelper("SynchroSegmentJobLog");
        }

        public async Task Execute(EnvelopeCategoryDTO envelopeCategory)
        {
            // Settings are loaded on every call; when the category flag is off the method returns
            // without writing any log entry.
            var settings = await _settingService.LoadSettingAsync<DataSynchronizationSettings>();

            if (!settings.SynchronizationCategoriesEnabled)
            {
                return;
            }

            // A null or empty list is logged only to the file log and skips processing entirely,
            // so no store mappings are touched.
            if (envelopeCategory.Categories == null || !envelopeCategory.Categories.Any())
            {
                _logger.LogError("List is null or empty."); // Логируем в Files Log
                return;
            }

            // Exceptions from any processor or from the mapping rebuild are caught here and not
            // rethrown, so the caller sees a completed task even when the pass failed.
            try
            {
                var processResilt = await ProcessSegments(envelopeCategory);

                // Логируем в таблицу Log (NOP)
                var logMessage = $"{nameof(SynchroSegmentJobService)}: Synchronization completed. {processResilt}";

                _logger.LogSuccess(logMessage); // Логируем в Files Log
                await _nopLogger.InformationAsync(logMessage);// Логируем в Nop таблицу
            }

            catch (Exception ex)
            {
                _logger.LogError($"{nameof(SynchroSegmentJobService)}: ", ex); // Логируем в Files Log
                await _nopLogger.ErrorAsync($"{nameof(SynchroSegmentJobService)}: {ex.ToString()}"); // Логируем в Nop таблицу
            }
        }

        /// <summary>
        /// The returned string holds only the count and timing line; the per-processor results are
        /// written to the file log inside this method and not returned.
        /// </summary>
        private async Task<string> ProcessSegments(EnvelopeCategoryDTO envelopeSegment)
        {
            var stopwatch = Stopwatch.StartNew();

            // DistinctBy keeps the first record for each ExternalERPID, so if two records share ID
            // "A" only the first reaches the processors; the mapping step below still reads the
            // full, undeduplicated list.
            var uniqueCategories = envelopeSegment.Categories.DistinctBy(s => s.ExternalERPID).ToList();

            // Parallel Processing for Insert, Update, and Delete
            var updateResult = _updator.UpdateSegments(uniqueCategories);
            var insertResult = _inserter.InsertSegments(uniqueCategories);
            var deleteResult = _deletor.DeleteSegmentsAsync(uniqueCategories);

            // If any processor faults, this await throws once all three have settled, so the bulk
            // delete and mapping rebuild below are never reached and existing store mappings stay
            // in place.
            await Task.WhenAll(updateResult, insertResult, deleteResult);

            // Categories and extenders are read after the processors have finished, so rows
            // they add in this run are mapped in the same run.
            var allCategories = await _categoryService.GetAllCategoriesAsync();
            var allCategoriesDictionary = allCategories.ToDictionary(c => c.Id, c => c);

            // Soft-deleted extenders are included and rows with an empty ERP ID are dropped.
            // DistinctBy keeps the first extender per ID, which stops ToDictionary from throwing
            // on duplicate keys.
            var allCategoryExtendersDictionary = _categoryExtendersRepository
                .GetAll(null, null, includeDeleted: true)
                .Where(se => !string.IsNullOrEmpty(se.ExternalERPID))
                .DistinctBy(se => se.ExternalERPID)
                .ToDictionary(se => se.ExternalERPID, se => se.NOPCCategoryID);

            // Built from the full envelope rather than uniqueCategories: records are grouped by
            // store ID, and records with an empty StoreExternalID get no mapping.
            var storeSegmentMapping = envelopeSegment.Categories
                .Where(s => !string.IsNullOrEmpty(s.StoreExternalID))
                .GroupBy(s => s.StoreExternalID)
                .ToDictionary(g => g.Key, g => g.ToList());

            var storeDictionary = _storeService.GetAllStores().ToDictionary(s => s.Id, s => s);

            // Same pattern as the category extenders: soft-deleted rows are included, empty
            // ExternalID is skipped, and the first match per ID wins.
            var storeExtendersDictionary = _storeExtendersRepository
                .GetAll(null, null, includeDeleted: true)
                .Where(se => !string.IsNullOrEmpty(se.ExternalID))
                .DistinctBy(se => se.ExternalID)
                .ToDictionary(s => s.ExternalID, s => s);

            // Called with the Category entity name before any inserts, so this deletion cannot
            // remove mappings that the loop below creates.
            await _storeMappingDelete.BulkDeleteStoreMappingsByEntityName(nameof(Category));

            foreach (var store in storeSegmentMapping)
            {

                // A store is mapped only when its ExternalID has an extender and that extender's
                // NOPCStoreID names an existing store; otherwise every record for that store is
                // skipped without logging.
                if (storeExtendersDictionary.TryGetValue(store.Key, out var storeExtender) && storeDictionary.TryGetValue(storeExtender.NOPCStoreID, out var nopStore))
                {
                    foreach (var segment in store.Value)
                    {
                        // Unresolved records are skipped without logging. A category listed under
                        // two stores gets a mapping for each.
                        if (allCategoryExtendersDictionary.TryGetValue(segment.ExternalERPID, out var nopCategoryId)
                            && allCategoriesDictionary.TryGetValue(nopCategoryId, out var category))
                        {
                            await _storeMappingService.InsertStoreMappingAsync(category, nopStore.Id);
                        }
                    }
                }
            }

            // Stop the stopwatch after processing
            stopwatch.Stop();
            // Counts deduplicated records, so an envelope with five rows and three distinct ERP
            // IDs reports 3.
            string segmentProcessStatus = $"Processed unique {uniqueCategories.Count()} segments. " +
                                         $"Time taken: {stopwatch.Elapsed} Datetime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}.";

            // Each processor task has already finished here; if one faulted, the earlier await
            // threw and Execute caught and logged the exception.
            string segmentProcessResult = $"\r\n                {segmentProcessStatus}\r\n                \r\n                " +
                $"Update result: {updateResult.Result}\r\n                " +
                $"Insert result: {insertResult.Result}\r\n                " +
                $"Delete result: {deleteResult.Result}";

            _logger.LogSuccess($"{nameof(SynchroSegmentJobService)}: " + segmentProcessResult);

            return segmentProcessStatus;
        }
    }
}
