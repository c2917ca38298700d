using System.Collections.Generic;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Models;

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
    public List<ElasticSearchProductItem> ProductIds { get; set; }

    /// <summary>
    /// Celkový počet nalezených dokumentů pro daný dotaz.
    /// </summary>
    public int TotalCount { get; set; }
}

/// <summary>
/// One hit: the product id and its relevance score.
/// </summary>
public class ElasticSearchProductItem
{
    public int ProductId { get; set; }

    public double Score { get; set; }
}
