/*
 * Creates, for every store with a server address set, an Elasticsearch index whose text fields use
 * a custom analyzer built from that store's language settings. For each store it loads the plugin
 * settings, builds a client just for that store, checks whether the index exists, and sends a
 * create request only when it does not. Results go to the log rather than back to the caller. One
 * catch surrounds the whole loop, so an exception in one store stops the stores after it.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Helpers;
using Nest;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Stores;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;

/// <summary>
/// Service responsible for creating the Elasticsearch index with an analyzer
/// that supports diacritics, stop words and stemming.
/// </summary>
public class ElasticIndexCreationService
{
    private readonly ISettingService _settingService;
    private readonly ILogger _logger;
    private readonly IStoreService _storeService;
    private readonly ILanguageService _languageService;

    public ElasticIndexCreationService(
        ISettingService settingService,
        ILogger logger,
        IStoreService storeService,
        ILanguageService languageService)
    {
        _settingService = settingService;
        _logger = logger;
        _storeService = storeService;
        _languageService = languageService;
    }

    /// <summary>
    /// Creates index (if missing) for each store.
    /// </summary>
    public async Task CreateIndexAsync()
    {
        try
        {
            var stores = await _storeService.GetAllStoresAsync();
            foreach (var store in stores)
            {
                // Settings are loaded per store Id, so each store can point at its own server,
                // index name and languages.
                var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(
                    store.Id);

                // Trailing slashes are trimmed before the Uri is built; an address of only "/"
                // becomes empty and is skipped like an unset one.
                var esHost = settings.ServerAddress?.TrimEnd('/');
                if (string.IsNullOrEmpty(esHost))
                {
                    await _logger.WarningAsync(
                        $"ElasticIndexCreationService: ServerAddress not set for store {store.Id}");
                    continue;
                }

                // The index name comes from the configured name and the store Id through the same
                // helper the indexing service uses, so both address the same index.
                var indexName = ElasticIndexHelper.GetIndexName(settings.IndexName, store.Id);

                // This client is built anew for each store on every call, with pinging disabled
                // and the API versioning header enabled.
                var config = new ConnectionSettings(new Uri(esHost))
                    .DisablePing()
                    .EnableApiVersioningHeader()
                    .Authenticate(settings);

                var client = new ElasticClient(config);

                // bail out if already exists
                var exists = await client.Indices.ExistsAsync(indexName);
                // An existing index is left as it is, so later changes to Analyzer, StopWords or
                // Stemmer only apply once the index is removed and created again.
                if (exists.Exists)
                {
                    await _logger.InformationAsync(
                        $"ElasticIndexCreationService: Index '{indexName}' already exists.");
                    continue;
                }

                // Each language setting falls back to "czech" when null and is lowercased; for
                // example Stemmer "German" gives a filter named "german_stemmer" with language
                // "german".
                var analyzerLang = (settings.Analyzer ?? "czech").ToLowerInvariant();
                var stopWordsLang = (settings.StopWords ?? "czech").ToLowerInvariant();
                var stemmerLang = (settings.Stemmer ?? "czech").ToLowerInvariant();

                var stopFilterName = $"{stopWordsLang}_stop";
                var stemmerName = $"{stemmerLang}_stemmer";
                var analyzerName = $"{analyzerLang}_analyzer";

                // Stop words use the predefined-list form, such as "_czech_". Lowercase runs first
                // so the stop list and stemmer match regardless of case, and asciifolding runs
                // last so those filters still see the accented forms.
                var createIndexResponse = await client.Indices.CreateAsync(indexName,
                    c => c
                        .Settings(s => s
                            .Analysis(a => a
                                .TokenFilters(tf => tf
                                    .Stop(stopFilterName, st => st.StopWords("_" + stopWordsLang + "_"))
                                    .Stemmer(stemmerName, st => st.Language(stemmerLang))
                                )
                                .Analyzers(an => an
                                    .Custom(analyzerName, ca => ca
                                        .Tokenizer("standard")
                                        .Filters("lowercase", stopFilterName, stemmerName, "asciifolding" /* aggressive diacritics removal */)
                                    )
                                )
                            )
                        )
                        // Map Name and Description as first-class searchable fields
                        .Map(m => m.Properties(p => p
                            .Text(t => t.Name("name").Analyzer(analyzerName))
                            .Text(t => t.Name("description").Analyzer(analyzerName))
                            .Keyword(k => k.Name("seName"))
                            .Number(n => n.Name("price").Type(NumberType.Float))
                            // extra mapping for fast suggestions
                            .SearchAsYouType(s => s.Name("nameSuggest").Analyzer(analyzerName).MaxShingleSize(3))
                            .Keyword(k => k.Name("sku"))
                            .Number(n => n.Name("popularity").Type(NumberType.Integer))
                        ))
                );

                // A failed create is only logged with its debug information, and the loop moves on
                // to the next store.
                if (!createIndexResponse.IsValid)
                {
                    await _logger.ErrorAsync(
                        $"ElasticIndexCreationService: Failed to create index '{indexName}'. {createIndexResponse.DebugInformation}");
                }
                else
                {
                    await _logger.InformationAsync(
                        $"ElasticIndexCreationService: Index '{indexName}' created with analyzer '{analyzerName}'.");
                }
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("ElasticIndexCreationService: Error during index creation.", ex);
        }
    }
}
