using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Enums;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Elasticsearch.Net;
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

        /// <summary>
        /// Sends the configured user (Basic) or API key with every request.
        /// </summary>
        public static ConnectionSettings Authenticate(this ConnectionSettings connectionSettings, ElasticFulltextSearchSettings settings) => settings.AuthType switch
        {
            ElasticAuthType.BasicAuth => connectionSettings.BasicAuthentication(settings.UserName, settings.Password),
            ElasticAuthType.ApiKey => connectionSettings.ApiKeyAuthentication(new ApiKeyAuthenticationCredentials(settings.ApiKey)),
            _ => connectionSettings
        };

        /// <summary>
        /// The key a client is kept under: the address with the credentials, so changed credentials
        /// get a new client.
        /// </summary>
        public static string ClientKey(ElasticFulltextSearchSettings settings) =>
            $"{settings.ServerAddress}|{settings.AuthType}|{settings.UserName}|{settings.Password}|{settings.ApiKey}";
    }
}
