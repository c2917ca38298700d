/*
 * Downloads the Heureka category XML from a configured URL on every call. It flattens the nested
 * CATEGORY tree into dropdown items, walking each branch depth-first so parents come before their
 * children.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Xml.Linq;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Implementations;

public class HeurekaCategoryService : IHeurekaCategoryService
{
    private string FeedUrl = HeurekaXMLFeedDefaults.HeurekaCategoryFeedUrl;
    private readonly IHttpClientFactory _httpClientFactory;

    public HeurekaCategoryService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<IList<SelectListItem>> GetAllCategoriesAsync()
    {
        var httpClient = _httpClientFactory.CreateClient();
        // Network errors and non-success statuses throw from GetStringAsync, and malformed XML
        // throws from Parse; neither is caught here.
        var response = await httpClient.GetStringAsync(FeedUrl);
        var doc = XDocument.Parse(response);

        var list = new List<SelectListItem>();
        // A document whose root is not HEUREKA yields an empty list.
        var heurekaRoot = doc.Element("HEUREKA");
        if (heurekaRoot != null)
        {
            foreach (var categoryElement in heurekaRoot.Elements("CATEGORY"))
            {
                ParseCategoryRecursive(categoryElement, list);
            }
        }
        return list;
    }

    private void ParseCategoryRecursive(XElement element, List<SelectListItem> list)
    {

        var fullName = element.Element("CATEGORY_FULLNAME")?.Value;
        var id = element.Element("CATEGORY_ID")?.Value;

        if (string.IsNullOrEmpty(fullName))
        {
            // Falls back to the short name when the full name is absent or empty.
            fullName = element.Element("CATEGORY_NAME")?.Value;
        }

        // Only names starting with Heureka.cz that have a non-empty id are kept. The id itself is
        // not stored, since both value and text hold the full name. Children are visited even when
        // their parent is skipped.
        if (!string.IsNullOrEmpty(fullName) && fullName.StartsWith("Heureka.cz") && !string.IsNullOrEmpty(id))
        {
            list.Add(new SelectListItem
            {
                Text = fullName,
                Value = fullName
            });
        }

        foreach (var sub in element.Elements("CATEGORY"))
        {
            ParseCategoryRecursive(sub, list);
        }
    }
}
