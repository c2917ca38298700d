/*
 * Option sets stored in the plugin settings: search mode, how query clauses combine, and how the
 * Elasticsearch client authenticates.
 */
namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Enums
{
    public enum ElasticSearchType
    {
        None = 0,
        Contains = 1,
        Fuzzy = 2,
    }

     public enum ElasticMatchingRule
     {
          Should = 0,
          Must = 1
     }
     public enum ElasticAuthType
     {
          None = 0,
          BasicAuth = 1,
          ApiKey = 2
     }
}
