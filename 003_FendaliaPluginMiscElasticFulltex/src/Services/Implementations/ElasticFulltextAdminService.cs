/*
 * Backs the plugin's admin configuration page: it reads the search settings for the active store
 * scope into a view model along with live index statistics, writes edited values back with
 * per-store override handling, and triggers index creation followed by a full reindex. The store
 * scope from the store context drives both read and save: a positive scope means one store's index
 * and that store's setting overrides, while zero means shared settings and a document count summed
 * across every store. Statistics are fetched best-effort, so a failed Elasticsearch call shows
 * error text in the model instead of breaking the page.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Stores;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Enums;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Models;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Helpers;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Interfaces;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations
{
    public class ElasticFulltextAdminService : IElasticFulltextAdminService
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IStoreService _storeService;
        private readonly ElasticIndexCreationService _indexCreationService;
        private readonly ElasticIndexingService _indexingService;
        private readonly ElasticUtilsService _elasticUtilsService;
        private readonly ILogger _logger;

        public ElasticFulltextAdminService(
            ISettingService settingService,
            IStoreContext storeContext,
            IStoreService storeService,
            ElasticIndexCreationService indexCreationService,
            ElasticIndexingService indexingService,
            ElasticUtilsService elasticUtilsService,
            ILogger logger)
        {
            _settingService = settingService;
            _storeContext = storeContext;
            _storeService = storeService;
            _indexCreationService = indexCreationService;
            _indexingService = indexingService;
            _elasticUtilsService = elasticUtilsService;
            _logger = logger;
        }

        /// <summary>
        /// Builds the model in three stages: it copies the settings, fills the index statistics
        /// inside a try block, then fills the override flags and dropdown lists. Because the last
        /// stage sits outside the try, a failed statistics call still yields a complete, editable
        /// form.
        /// </summary>
        public async Task<ConfigurationModel> PrepareModelAsync()
        {
            // In nopCommerce this is 0 for the all-stores scope and a store id otherwise;
            // LoadSettingAsync then layers that store's overrides over the shared values.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(storeScope);

            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                SearchActive = settings.SearchActive,
                RecommendationActive = settings.RecommendationActive,
                HighlightSearchTerm = settings.HighlightSearchTerm,
                ServerAddress = settings.ServerAddress,
                IndexName = settings.IndexName,
                ResultLimit = settings.ResultLimit,
                ImmediatelyUpdate = settings.ImmediatelyUpdate,
                SearchType = settings.SearchType,
                RuleForMatching = settings.RuleForMatching,
                StopWords = settings.StopWords,
                Analyzer = settings.Analyzer,
                Stemmer = settings.Stemmer,
                AuthType = settings.AuthType,
                UserName = settings.UserName,
                Password = settings.Password,
                ApiKey = settings.ApiKey
            };

            // Any exception from the statistics calls below is logged and replaces all three
            // statistics with the same error text; the settings already copied and the later
            // stages are unaffected.
            try
            {
                if (storeScope > 0)
                {
                    // The per-store name is composed inline and lowercased, since Elasticsearch
                    // index names must be lowercase. For example, IndexName "Products" with scope
                    // 3 gives "products-store-3".
                    var indexName = $"{settings.IndexName}-store-{storeScope}".ToLowerInvariant();
                    if (await _elasticUtilsService.IndexExistsAsync(indexName, storeScope))
                    {
                        var docCount = await _elasticUtilsService.GetDocumentCountAsync(indexName, storeScope);
                        var indexSize = await _elasticUtilsService.GetIndexSizeAsync(indexName, storeScope);
                        // A null count or size from the utils service is shown as a dash instead
                        // of failing. Connections are not queried and are reported as not
                        // available.
                        model.IndexedProductsCount = docCount?.ToString() ?? "-";
                        model.IndexSize = indexSize ?? "-";
                        model.ConnectionsCount = "N/A";
                    }
                    else
                    {
                        // A missing index is not treated as an error: the count field carries
                        // placeholder text and the other two fields show dashes.
                        model.IndexedProductsCount = "Index neexistuje";
                        model.IndexSize = "-";
                        model.ConnectionsCount = "-";
                    }
                }
                else
                {
                    // For the all-stores scope, documents are summed over every store's index.
                    // Stores whose index doesn't exist, or whose count comes back null, add
                    // nothing: counts of 120 and 80 plus one missing index give "200". Size and
                    // connections are not summed, only labelled as aggregated.
                    var stores = await _storeService.GetAllStoresAsync();
                    long totalDocs = 0;
                    foreach (var store in stores)
                    {
                        var indexName = ElasticIndexHelper.GetIndexName(settings.IndexName, store.Id, null);
                        if (await _elasticUtilsService.IndexExistsAsync(indexName, store.Id))
                        {
                            var docCount = await _elasticUtilsService.GetDocumentCountAsync(indexName, store.Id);
                            if (docCount.HasValue) totalDocs += docCount.Value;
                        }
                    }
                    model.IndexedProductsCount = totalDocs.ToString();
                    model.IndexSize = "Aggregated";
                    model.ConnectionsCount = "Aggregated";
                }
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("ElasticFulltextSearch: error retrieving statistics.", ex);
                model.IndexedProductsCount = "Chyba";
                model.IndexSize = "Chyba";
                model.ConnectionsCount = "Chyba";
            }

            // Override flags only matter for a concrete store. Each one records whether a
            // store-specific value is stored for that setting, and for scope 0 they keep their
            // default values.
            if (storeScope > 0)
            {
                model.SearchActive_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SearchActive, storeScope);
                model.RecommendationActive_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.RecommendationActive, storeScope);
                model.HighlightSearchTerm_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HighlightSearchTerm, storeScope);
                model.ServerAddress_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ServerAddress, storeScope);
                model.IndexName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.IndexName, storeScope);
                model.ResultLimit_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ResultLimit, storeScope);
                model.ImmediatelyUpdate_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ImmediatelyUpdate, storeScope);
                model.SearchType_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SearchType, storeScope);
                model.RuleForMatching_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.RuleForMatching, storeScope);
                model.StopWords_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.StopWords, storeScope);
                model.Analyzer_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Analyzer, storeScope);
                model.Stemmer_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Stemmer, storeScope);
                model.AuthType_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.AuthType, storeScope);
                model.UserName_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UserName, storeScope);
                model.Password_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Password, storeScope);
                model.ApiKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
            }

            // Each enum becomes a dropdown whose values are the numeric enum values as strings and
            // whose texts are the member names, with the currently stored option preselected. The
            // same pattern is repeated for matching rules and auth types.
            model.AvailableSearchTypes = Enum.GetValues(typeof(ElasticSearchType))
                .Cast<ElasticSearchType>()
                .Select(x => new SelectListItem
                {
                    Value = ((int)x).ToString(),
                    Text = x.ToString(),
                    Selected = x == settings.SearchType
                }).ToList();

            model.AvailableMatchingRules = Enum.GetValues(typeof(ElasticMatchingRule))
                .Cast<ElasticMatchingRule>()
                .Select(x => new SelectListItem
                {
                    Value = ((int)x).ToString(),
                    Text = x.ToString(),
                    Selected = x == settings.RuleForMatching
                }).ToList();

            model.AvailableAuthTypes = Enum.GetValues(typeof(ElasticAuthType))
                .Cast<ElasticAuthType>()
                .Select(x => new SelectListItem
                {
                    Value = ((int)x).ToString(),
                    Text = x.ToString(),
                    Selected = x == settings.AuthType
                }).ToList();

            return model;
        }

        /// <summary>
        /// Copies every edited field from the posted model onto settings loaded for the same scope,
        /// then persists each one through the per-store override rule.
        /// </summary>
        public async Task SaveSettingsAsync(ConfigurationModel model)
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(storeScope);

            settings.SearchActive = model.SearchActive;
            settings.RecommendationActive = model.RecommendationActive;
            settings.HighlightSearchTerm = model.HighlightSearchTerm;
            settings.ServerAddress = model.ServerAddress;
            settings.IndexName = model.IndexName;
            settings.ResultLimit = model.ResultLimit;
            settings.ImmediatelyUpdate = model.ImmediatelyUpdate;
            settings.SearchType = model.SearchType;
            settings.RuleForMatching = model.RuleForMatching;
            settings.StopWords = model.StopWords;
            settings.Analyzer = model.Analyzer;
            settings.Stemmer = model.Stemmer;
            settings.AuthType = model.AuthType;
            settings.UserName = model.UserName;
            settings.Password = model.Password;
            settings.ApiKey = model.ApiKey;

            // With a store scope, a checked override writes the value for that store, and an
            // unchecked one removes the store's value so the shared one applies. With scope 0 the
            // value is saved as the shared setting. Each call passes false to skip clearing the
            // cache, so the cache is cleared once at the end instead of sixteen times.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SearchActive, model.SearchActive_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.RecommendationActive, model.RecommendationActive_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HighlightSearchTerm, model.HighlightSearchTerm_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ServerAddress, model.ServerAddress_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.IndexName, model.IndexName_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ResultLimit, model.ResultLimit_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ImmediatelyUpdate, model.ImmediatelyUpdate_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SearchType, model.SearchType_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.RuleForMatching, model.RuleForMatching_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.StopWords, model.StopWords_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Analyzer, model.Analyzer_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Stemmer, model.Stemmer_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AuthType, model.AuthType_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UserName, model.UserName_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Password, model.Password_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiKey, model.ApiKey_OverrideForStore, storeScope, false);

            // Without this single clear, reads served from the settings cache could still return
            // the previous values after saving.
            await _settingService.ClearCacheAsync();
        }

        /// <summary>
        /// Creates the index first and fills it with every product only after creation completes.
        /// If creation throws, indexing is never attempted. Failures are not logged here; the
        /// exception message is returned for the caller to show, and success returns a null
        /// message.
        /// </summary>
        public async Task<(bool success, string message)> CreateAndIndexAsync()
        {
            try
            {
                await _indexCreationService.CreateIndexAsync();
                await _indexingService.IndexAllProductsAsync();
                return (true, null);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
    }
}
