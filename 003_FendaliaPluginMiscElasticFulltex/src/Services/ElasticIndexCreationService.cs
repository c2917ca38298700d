/*
 * Creates the Elasticsearch product index once, using the server address and index name from the
 * plugin settings. It builds its own client on each call. If the index already exists, it returns
 * without changing anything. Otherwise it creates the index with a Czech text analyzer and a fixed
 * field mapping. No failure reaches the caller: missing configuration is logged as a warning, and
 * a rejected request or any exception is logged as an error.
 */
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nest;
using Fendalia.Plugin.Misc.ElasticFulltextSearch;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services;

public class ElasticIndexCreationService
{
    private readonly ISettingService _settingService;
    private readonly ILogger _logger;

    public ElasticIndexCreationService(
        ISettingService settingService,
        ILogger logger)
    {
        _settingService = settingService;
        _logger = logger;
    }

    public async Task CreateIndexAsync()
    {
        try
        {
            var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>();
            var elasticSearchUrl = settings.ServerAddress?.TrimEnd('/');

            if (string.IsNullOrEmpty(elasticSearchUrl))
            {
                await _logger.WarningAsync($"ElasticIndexCreationService: ServerAddress is not set in the plugin configuration.");
                return;
            }

            // new Uri throws for an address that is not an absolute URI. The catch below turns
            // that into a logged error.
            var settingsObj = new ConnectionSettings(new Uri(elasticSearchUrl))
                .DefaultIndex(settings.IndexName);

            var client = new ElasticClient(settingsObj);

            // An index that already exists is left unchanged, so edits to the analyzer or mapping
            // below take effect only after that index is removed.
            var indexExists = await client.Indices.ExistsAsync(settings.IndexName);
            if (indexExists.Exists)
            {
                await _logger.InformationAsync("ElasticIndexCreationService: Index 'products' already exists and will not be recreated.");
                return;
            }

            // Text fields use the custom analyzer: standard tokenizer, then lowercase, then the
            // built-in Czech stop word list, then the Czech stemmer. Lowercasing comes first
            // because the stop filter compares the exact token text. seName is a keyword field and
            // matches only as one whole value. price is stored as a float.
            var createIndexResponse = await client.Indices.CreateAsync(settings.IndexName, c => c
                    .Settings(s => s.Analysis(a => a
                        .TokenFilters(tf => tf
                            .Stop("czech_stop", st => st.StopWords("_czech_"))
                            .Stemmer("czech_stemmer", st => st.Language("czech"))
                        )
                        .Analyzers(an => an
                            .Custom("czech_analyzer", ca => ca
                                .Tokenizer("standard")
                                .Filters("lowercase", "czech_stop", "czech_stemmer")
                            )
                        )
                    ))
                    .Map(m => m
                        .Properties(p => p
                            .Text(t => t
                                .Name("name")
                                .Analyzer("czech_analyzer")
                            )
                            .Text(t => t
                                .Name("shortDescription")
                                .Analyzer("czech_analyzer")
                            )
                            .Text(t => t
                                .Name("fullDescription")
                                .Analyzer("czech_analyzer")
                            )
                            .Keyword(k => k
                                .Name("seName")
                            )
                            .Number(n => n
                                .Name("price")
                                .Type(NumberType.Float)
                            )
                        )
                    )
                );
            // NEST reports a rejected request through IsValid instead of throwing, so the server's
            // debug information is logged here.
            if (!createIndexResponse.IsValid)
            {
                await _logger.ErrorAsync($"ElasticIndexCreationService: Failed to create index. {createIndexResponse.DebugInformation}");
            }
        }   
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"ElasticIndexCreationService: An error occurred during index creation.", ex);
        }
    }
}
