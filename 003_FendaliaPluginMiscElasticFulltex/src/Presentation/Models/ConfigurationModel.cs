/*
 * Carries the Elasticsearch full-text search plugin's settings between the admin configuration
 * page and the code that fills and saves them. Each setting has a bool named after it with the
 * suffix _OverrideForStore. Enum settings also come with a list of dropdown options. The index
 * statistics fields have no such flag. IndexName has one.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Enums;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Models;

/// <summary>
/// Declared as a record, so instances with equal property values compare equal; the IList
/// properties still compare by reference.
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// Id of the store whose settings are being edited; the _OverrideForStore flags take their
    /// meaning from this scope.
    /// </summary>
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

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.RecommendationActive")]
    public bool RecommendationActive { get; set; }
    public bool RecommendationActive_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.HighlightSearchTerm")]
    public bool HighlightSearchTerm { get; set; }
    public bool HighlightSearchTerm_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.ResultLimit")]
    public int ResultLimit { get; set; }
    public bool ResultLimit_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.ImmediatelyUpdate")]
    public bool ImmediatelyUpdate { get; set; }
    public bool ImmediatelyUpdate_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.SearchType")]
    public ElasticSearchType SearchType { get; set; }
    public bool SearchType_OverrideForStore { get; set; }
    /// <summary>
    /// Options for the SearchType dropdown. It starts as an empty list, so a view can loop over it
    /// before anything is added. It is not a setting and has no override flag.
    /// </summary>
    public IList<SelectListItem> AvailableSearchTypes { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.RuleForMatching")]
    public ElasticMatchingRule RuleForMatching { get; set; }
    public bool RuleForMatching_OverrideForStore { get; set; }
    /// <summary>
    /// Dropdown options for RuleForMatching, set up the same way as AvailableSearchTypes.
    /// </summary>
    public IList<SelectListItem> AvailableMatchingRules { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.StopWords")]
    public string StopWords { get; set; }
    public bool StopWords_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.Analyzer")]
    public string Analyzer { get; set; }
    public bool Analyzer_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.Stemmer")]
    public string Stemmer { get; set; }
    public bool Stemmer_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.AuthType")]
    public ElasticAuthType AuthType { get; set; }
    public bool AuthType_OverrideForStore { get; set; }
    /// <summary>
    /// Dropdown options for AuthType, again an empty list until filled.
    /// </summary>
    public IList<SelectListItem> AvailableAuthTypes { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.UserName")]
    public string UserName { get; set; }
    public bool UserName_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.Password")]
    public string Password { get; set; }
    public bool Password_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.ApiKey")]
    public string ApiKey { get; set; }
    public bool ApiKey_OverrideForStore { get; set; }

    /// <summary>
    /// The index details are held as preformatted text, not numbers.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.IndexedProductsCount")]
    public string IndexedProductsCount { get; set; }

    /// <summary>
    /// Like IndexedProductsCount, this is text and has no override flag, unlike the settings above.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.IndexSize")]
    public string IndexSize { get; set; }

    /// <summary>
    /// Statistics field like IndexSize: text, with no override flag.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.ConnectionsCount")]
    public string ConnectionsCount { get; set; }

    /// <summary>
    /// Sits among the statistics fields but, unlike them, has an override flag, so the index name
    /// is saved per store.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.ElasticFulltextSearch.Fields.IndexName")]
    public string IndexName { get; set; }
    public bool IndexName_OverrideForStore { get; set; }
}
