/*
 * Holds the plugin's stored settings: the search switch, the Elasticsearch server address and
 * index name, and counters for the index.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch;

public class ElasticFulltextSearchSettings : ISettings
{
    public bool SearchActive { get; set; }

    public string ServerAddress { get; set; }

    public int IndexedProductsCount { get; set; }

    public int IndexSize { get; set; }

    public string ConnectionsCount { get; set; }

    public string IndexName { get; set; }
}
