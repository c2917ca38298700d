/*
 * Builds or reuses an Elasticsearch client for a store from its saved settings, then uses it to
 * check an index, count its documents, report its size as text and run paged product searches. All
 * instances share one static client cache. Each public method loads the store's settings again
 * through GetClientAsync, so a changed setting is seen on the next call. CreateSafeIndexName needs
 * no client and only turns a store name into a unique lowercase index name.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Enums;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Models;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Helpers;
using Nest;
using Nop.Services.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations
{
    public class ElasticUtilsService
    {
        private readonly ISettingService _settingService;
        /// <summary>
        /// Static, so every instance and every store shares the same clients; the key holds the
        /// address, auth values and index name, so stores with identical settings share one client.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ElasticClient> _clients = new ConcurrentDictionary<string, ElasticClient>();

        public ElasticUtilsService(ISettingService settingService)
        {
            _settingService = settingService;
        }

        // Helper to get ElasticClient
        private async Task<ElasticClient> GetClientAsync(int storeId)
        {
            var esSetting = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(storeId);

            // A null address stays null here and is rejected by the blank check below, as is an
            // address made only of slashes.
            var serverAddress = esSetting.ServerAddress?.TrimEnd('/');

            if (string.IsNullOrWhiteSpace(serverAddress))
            {
                throw new Exception($"ElasticUtilsService: ServerAddress není nakonfigurováno pro store {storeId}.");
            }

            if (!Uri.IsWellFormedUriString(serverAddress, UriKind.Absolute))
            {
                serverAddress = "http://" + serverAddress;

                if (!Uri.IsWellFormedUriString(serverAddress, UriKind.Absolute))
                {
                    throw new Exception($"ElasticUtilsService: Neplatná URL v ServerAddress: '{esSetting.ServerAddress}' pro store {storeId}");
                }
            }
            // This base name only becomes the client's default index; the methods below pass an
            // explicit index name on every request.
            var indexName = string.IsNullOrWhiteSpace(esSetting.IndexName) ? "products" : esSetting.IndexName;
            // One client is kept per server address, credentials and index, so setting changes take
            // effect without a restart.
            return _clients.GetOrAdd(ElasticIndexHelper.ClientKey(esSetting) + "|" + indexName, _ => new ElasticClient(new ConnectionSettings(new Uri(serverAddress))
                           .DefaultIndex(indexName).Authenticate(esSetting)));
        }

        public async Task<bool> IndexExistsAsync(string indexName, int storeId)
        {
            var client = await GetClientAsync(storeId);
            var response = await client.Indices.ExistsAsync(indexName);
            return response.Exists;
        }

        /// <summary>
        /// An invalid response, such as a missing index or a failed connection, gives null instead
        /// of an exception.
        /// </summary>
        public async Task<long?> GetDocumentCountAsync(string indexName, int storeId)
        {
            var client = await GetClientAsync(storeId);
            var countResponse = await client.CountAsync<object>(c => c.Index(indexName));
            return countResponse.IsValid ? countResponse.Count : null;
        }

        public async Task<string?> GetIndexSizeAsync(string indexName, int storeId)
        {
            var client = await GetClientAsync(storeId);
            var statsResponse = await client.Indices.StatsAsync(indexName);

            // The stats are looked up by the exact name passed in, so a name the server reports
            // under another key also gives null.
            if (!statsResponse.IsValid || !statsResponse.Indices.ContainsKey(indexName))
            {
                return null;
            }

            // Missing store stats count as 0 bytes and so print as "0 B".
            var sizeInBytes = Convert.ToInt64(statsResponse.Indices[indexName].Total.Store?.SizeInBytes ?? 0);

            return FormatBytes(sizeInBytes);
        }
        /// <summary>
        /// Picks the unit from the base-1024 logarithm: 1536 gives log ratio about 1.06, place 1,
        /// 1536/1024 = 1.5, so "1.5 KB"; 1023 stays at place 0 and prints "1023 B".
        /// </summary>
        private static string FormatBytes(long byteCount)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB" };
            if (byteCount == 0)
                return "0 B";

            int place = Convert.ToInt32(Math.Floor(Math.Log(byteCount) / Math.Log(1024)));
            double num = byteCount / Math.Pow(1024, place);
            return $"{num:0.##} {suffix[place]}";
        }
        /// <summary>
        /// pageIndex counts from zero: page 2 with size 20 starts at hit 40. The index searched is
        /// the base name plus "-store-" and the store id in lowercase, e.g. "Products" for store 2
        /// gives "products-store-2".
        /// </summary>
        public async Task<ElasticSearchResult> SearchProductIdsAsync(string keywords, int pageIndex, int pageSize, int storeId, bool searchOnlyName = false)
        {
            var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(storeId);
            var client = await GetClientAsync(storeId);

            var baseIndexName = string.IsNullOrWhiteSpace(settings.IndexName) ? "products" : settings.IndexName;
            string indexName = ElasticIndexHelper.GetIndexName(baseIndexName, storeId);

            // Only the Contains branch uses this; removing * and ? keeps user input from adding
            // its own wildcards, and null keywords become an empty string.
            var safeKeywords = keywords?.Replace("*", "").Replace("?", "") ?? "";

            // Must makes every word of the query required in a matched field; any other rule lets
            // one word suffice.
            var operatorType = settings.RuleForMatching == ElasticMatchingRule.Must ? Operator.And : Operator.Or;

            var searchResponse = await client.SearchAsync<ProductIndexModel>(s => s
                .Index(indexName)
                .From(pageIndex * pageSize)
                .Size(pageSize)
                .Query(q =>
                {
                    // A name-only search always uses a plain match, even when the search type is
                    // Contains; only Fuzzy adds fuzziness here.
                    if (searchOnlyName)
                    {
                        return q.Match(m => m
                                .Field(p => p.Name)
                                .Query(keywords)
                                .Operator(operatorType)
                                .Fuzziness(settings.SearchType == ElasticSearchType.Fuzzy ? Fuzziness.Auto : null)
                            );
                    }

                    switch (settings.SearchType)
                    {
                        case ElasticSearchType.Fuzzy:
                            // Name carries a boost of 3, so a hit in the name outranks the same
                            // hit in the description or SKU.
                            return q.MultiMatch(m => m
                                .Fields(f => f
                                    .Field(p => p.Name, 3)
                                    .Field(p => p.Description)
                                    .Field(p => p.Sku)
                                )
                                .Query(keywords)
                                .Operator(operatorType)
                                .Fuzziness(Fuzziness.Auto)
                            );

                        case ElasticSearchType.Contains:
                            // The pattern is lowercased, so it only finds text stored in lowercase
                            // in these fields.
                            return q.Bool(b =>
                            {
                                var conditions = new List<Func<QueryContainerDescriptor<ProductIndexModel>, QueryContainer>>
                                {
                                    d => d.Wildcard(w => w.Field(p => p.Name).Value($"*{safeKeywords.ToLower()}*")),

                                    i => i.Wildcard(w => w.Field(p => p.Description).Value($"*{safeKeywords.ToLower()}*")),

                                    k => k.Wildcard(w => w.Field(p => p.Sku).Value($"*{safeKeywords.ToLower()}*"))
                                };

                                // Must requires the term in at least one of the three fields, not
                                // in all three; Should with no must clause beside it needs one too.
                                if (settings.RuleForMatching == ElasticMatchingRule.Must)
                                    return b.Should(conditions).MinimumShouldMatch(1);
                                else
                                    return b.Should(conditions);
                            });

                        case ElasticSearchType.None:
                        default:
                        // None and any unknown type use the same boosted multi-field search as
                        // Fuzzy, with no edit tolerance.
                        return q.MultiMatch(m => m
                                    .Fields(f => f
                                        .Field(p => p.Name, 3)
                                        .Field(p => p.Description)
                                        .Field(p => p.Sku)
                                    )
                                    .Query(keywords)
                                    .Operator(operatorType)
                                );
                    }
                })
            );

            // A failed search throws, with the server error if there is one, else the transport
            // exception's message, and keeps that exception as the inner one.
            if (!searchResponse.IsValid)
                throw new Exception($"ElasticUtilsService: Vyhledávání selhalo: {searchResponse.ServerError?.ToString() ?? searchResponse.OriginalException?.Message}", searchResponse.OriginalException);

            // A hit with no score is given 0, so the list keeps the server's hit order while the
            // scores stay readable.
            var productIds = searchResponse.Hits.Select(hit => new ElasticSearchProductItem
            {
                ProductId = hit.Source.ProductId,
                Score = hit.Score ?? 0
            }).ToList();

            // The total from the server is a long and is narrowed to int here.
            return new ElasticSearchResult
            {
                ProductIds = productIds,
                TotalCount = (int)searchResponse.Total
            };
        }

        /// <summary>
        /// The new GUID makes every call return a different name, even for the same store.
        /// </summary>
        public string CreateSafeIndexName(string storeName)
        {
            // nahradí mezery
            string baseName = $"{storeName}_Products_{Guid.NewGuid()}".ToLowerInvariant();
            // FormD splits accented letters into a base letter and a combining mark, which the
            // \p{Mn} class below removes, so "Můj Obchod" becomes "mujobchod_products_" plus the
            // GUID.
            string normalized = baseName.Normalize(NormalizationForm.FormD);
            // Whitespace, hyphens (including those inside the GUID), quotes, angle brackets,
            // slashes, backslashes, commas, pipes, question marks and asterisks are removed;
            // underscores stay.
            string result = Regex.Replace(normalized.Trim(), @"[\p{Mn}\s\-\""\<\>\\/,\|\>\?\*]+", string.Empty);
            return result.Normalize(NormalizationForm.FormC).Trim();
        }

    }
}
