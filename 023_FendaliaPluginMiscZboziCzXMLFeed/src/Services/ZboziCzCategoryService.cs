/*
 * Downloads the category tree from the JSON address held in FeedUrl and flattens it into dropdown
 * items. GetAllCategoriesAsync fetches and deserializes the JSON into nested ZboziCategory nodes,
 * matching property names case-insensitively. It then passes each root node to TraverseCategories,
 * which walks the tree depth-first and appends to one shared list. Parents are therefore listed
 * before their descendants, and siblings keep their JSON order.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services
{
    public class ZboziCzCategoryService : IZboziCzCategoryService
    {
        private string FeedUrl = ZboziCzXMLFeedDefaults.ZboziCzCategoryFeedUrl;
        public async Task<IList<SelectListItem>> GetAllCategoriesAsync()
        {
            // A new client is created and disposed on every call. A network error, or a
            // non-success status from GetStringAsync, raises an exception that propagates to the
            // caller.
            using var httpClient = new System.Net.Http.HttpClient();
            var json = await httpClient.GetStringAsync(FeedUrl);

            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            // Deserializace JSON do modelu ZboziCategory
            var rootNodes = JsonSerializer.Deserialize<List<ZboziCategory>>(json, options);

            // Vytvoření seznamu pro rozbalovací seznam (selectlist)
            var selectList = new List<SelectListItem>();

            // Deserialize returns null when the document is the JSON literal null. In that case an
            // empty list is returned.
            if (rootNodes != null)
            {
                foreach (var root in rootNodes)
                {
                    TraverseCategories(root, selectList);
                }
            }

            return selectList;
        }

        /// <summary>
        /// A node is listed only when it has an Id and non-empty CategoryText. Its children are
        /// still walked when it is skipped, so deeper categories under an unlisted node are kept.
        /// </summary>
        private void TraverseCategories(ZboziCategory node, List<SelectListItem> list)
        {
            // Pokud má kategorie ID a CategoryText, je to kategorie (ne název pole)
            if (node.Id != null && !string.IsNullOrEmpty(node.CategoryText))
            {
                // Both Text and Value carry the CategoryText, so the selected value stored
                // elsewhere is that text, not the numeric Id.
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

        // Model pro deserializaci
        private class ZboziCategory
        {
            public string Name { get; set; }
            public int? Id { get; set; }
            public string CategoryText { get; set; }
            public List<ZboziCategory> Children { get; set; }
        }
    }
}
