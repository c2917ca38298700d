namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Models;

/// <summary>
/// Jednoduchý model, kterým v Elasticsearch indexujeme produkt.
/// </summary>
public class ProductIndexModel
{
    /// <summary>
    /// The identifier returned by searches and used to delete a product's document.
    /// </summary>
    public int ProductId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string Sku { get; set; }

    public string SeName { get; set; }

    public decimal Price { get; set; }
}
