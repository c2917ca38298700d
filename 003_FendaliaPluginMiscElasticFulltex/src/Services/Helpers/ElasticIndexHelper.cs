using Nest;
using Nop.Services.Logging;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Helpers
{
    public static class ElasticIndexHelper
    {
        public static string GetIndexName(string baseIndexName, int storeId, ILogger? logger = null)
        {
            if (string.IsNullOrWhiteSpace(baseIndexName))
            {
                // Blocks on the async warning, since this helper is synchronous.
                logger?.WarningAsync($"Elastic: Base index name is null/empty for store {storeId}, using fallback 'products'").Wait();
                baseIndexName = "products";
            }
            // Lowercased because Elasticsearch index names must be lowercase; "Shop" and store 2
            // give "shop-store-2".
            return $"{baseIndexName}-store-{storeId}".ToLowerInvariant();
        }
    }
}
