using System.Collections.Generic;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Models;

/// <summary>
/// Model zachycující výsledek vyhledávání v Elasticsearch:
/// - seznam nalezených ProductId,
/// - celkový počet výsledků (Total).
/// </summary>
public class ElasticSearchResult
{
    /// <summary>
    /// Seznam ProductId nalezených v indexu podle klíčových slov.
    /// </summary>
    public List<int> ProductIds { get; set; }

    /// <summary>
    /// Celkový počet nalezených dokumentů pro daný dotaz.
    /// </summary>
    public int TotalCount { get; set; }
}
