/*
 * Per-store configuration for the plugin, persisted by the settings service: search toggles,
 * Elasticsearch connection and index details, query tuning and credentials.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Enums;
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings
{
    public class ElasticFulltextSearchSettings : ISettings
    {
        public bool SearchActive { get; set; }
        public bool RecommendationActive { get; set; }
        public bool HighlightSearchTerm { get; set; }
        public string ServerAddress { get; set; }
        public int IndexedProductsCount { get; set; }
        public int IndexSize { get; set; }
        public string ConnectionsCount { get; set; }
        public string IndexName { get; set; }
        /// <summary>
        /// Property initializers apply only when no stored value replaces them; ResultLimit starts
        /// at 20.
        /// </summary>
        public int ResultLimit { get; set; } = 20;
        /// <summary>
        /// Gates the product event consumer; when it is false, product inserts, updates and deletes
        /// leave the index untouched.
        /// </summary>
        public bool ImmediatelyUpdate { get; set; }
        public ElasticSearchType SearchType { get; set; } = ElasticSearchType.Fuzzy;
        /// <summary>
        /// Has no initializer, so it starts as Should, the zero value.
        /// </summary>
        public ElasticMatchingRule RuleForMatching { get; set; }
        public string StopWords { get; set; } = "czech";
        public string Analyzer { get; set; } = "czech";
        public string Stemmer { get; set; } = "czech";
        /// <summary>
        /// Has no initializer, so it starts as None, the zero value.
        /// </summary>
        public ElasticAuthType AuthType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ApiKey { get; set; }
    }
}
