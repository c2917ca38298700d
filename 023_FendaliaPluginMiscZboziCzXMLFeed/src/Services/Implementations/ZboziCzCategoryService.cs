/*
 * Fetches the Zbozi.cz category tree as JSON from the feed URL in ZboziCzXMLFeedDefaults and
 * flattens it into dropdown items. GetAllCategoriesAsync downloads and deserializes the tree, and
 * TraverseCategories walks each node depth-first, parent before children, adding one
 * SelectListItem per usable node.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Implementations
{
    public class ZboziCzCategoryService : IZboziCzCategoryService
    {
        private string FeedUrl = ZboziCzXMLFeedDefaults.ZboziCzCategoryFeedUrl;
        private readonly IHttpClientFactory _httpClientFactory;

        public ZboziCzCategoryService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<IList<SelectListItem>> GetAllCategoriesAsync()
        {
            var httpClient = _httpClientFactory.CreateClient();
            // Downloaded again on every call with no caching; HTTP and JSON errors propagate to
            // the caller.
            var json = await httpClient.GetStringAsync(FeedUrl);

            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            var categories = JsonSerializer.Deserialize<List<ZboziCategory>>(json, options);

            var list = new List<SelectListItem>();

            if (categories != null)
            {
                foreach (var category in categories)
                {
                    TraverseCategories(category, list);
                }
            }

            return list;
        }

        private void TraverseCategories(ZboziCategory node, List<SelectListItem> list)
        {
            // Only nodes with an Id and non-empty CategoryText are added, but children are visited
            // either way; a root without Id whose child has Id 5 and text X yields just X.
            if (node.Id.HasValue && !string.IsNullOrEmpty(node.CategoryText))
            {
                // Text and Value are both CategoryText, so the selection saved by the admin
                // widgets is the category text itself.
                list.Add(new SelectListItem
                {
                    Text = node.CategoryText,
                    Value = node.CategoryText
                });
            }

            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    TraverseCategories(child, list);
                }
            }
        }

        private class ZboziCategory
        {
            public string Name { get; set; }
            public int? Id { get; set; }
            public string CategoryText { get; set; }
            public List<ZboziCategory> Children { get; set; }
        }
    }
}
