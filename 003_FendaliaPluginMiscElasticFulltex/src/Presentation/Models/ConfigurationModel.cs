using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Models;

public record ConfigurationModel : BaseNopModel
{
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.SearchActive")]
    public bool SearchActive { get; set; }

    /// <summary>
    /// Pairs with SearchActive; nopCommerce's store-scope override checkbox binds by this
    /// Name_OverrideForStore pattern, so rename both together.
    /// </summary>
    public bool SearchActive_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.ServerAddress")]
    public string ServerAddress { get; set; }

    /// <summary>
    /// Same override pairing for ServerAddress.
    /// </summary>
    public bool ServerAddress_OverrideForStore { get; set; }

    /// <summary>
    /// The index details are held as preformatted text, not numbers.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.IndexedProductsCount")]
    public string IndexedProductsCount { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.IndexSize")]
    public string IndexSize { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.ConnectionsCount")]
    public string ConnectionsCount { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.IndexName")]
    public string IndexName { get; set; }
}
