/*
 * Downloads Heureka's category export and turns it into select-list items for the admin, walking
 * the nested CATEGORY elements depth first.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Fendalia.Plugin.Misc.HeurekaXMLFeed;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Services
{
    public class HeurekaCategoryService : IHeurekaCategoryService
    {
        //URL pro stáhnutí XML s kategoriemi Heureky
        private string FeedUrl = HeurekaXMLFeedDefaults.HeurekaCategoryFeedUrl;

        public async Task<IList<SelectListItem>> GetAllCategoriesAsync()
        {
            using var httpClient = new HttpClient();
            // A failed request or a non-success status throws to the caller. Nothing is cached, so
            // every call fetches the whole file again.
            var xmlString = await httpClient.GetStringAsync(FeedUrl);

            // Malformed XML makes Parse throw.
            var xdoc = XDocument.Parse(xmlString);
            var result = new List<SelectListItem>();
            // If the root element is not HEUREKA, the result stays empty.
            var heureka = xdoc.Element("HEUREKA");
            if (heureka != null)
            {
                foreach (var category in heureka.Elements("CATEGORY"))
                {
                    ParseCategoryRecursive(category, result);
                }
            }
            return result;
        }

        private void ParseCategoryRecursive(XElement element, List<SelectListItem> list)
        {
            // Zkus zjistit fullname nebo name (pokud existuje)
            var fullname = element.Element("CATEGORY_FULLNAME")?.Value;
            var name = element.Element("CATEGORY_ID")?.Value;
            // CATEGORY_NAME is used when the full name is missing or empty.
            if (string.IsNullOrEmpty(fullname))
                fullname = element.Element("CATEGORY_NAME")?.Value;

            // Pokud je to nějaká "Heureka.cz" hodnota, přidej
            if (!string.IsNullOrEmpty(fullname) && fullname.StartsWith("Heureka.cz") && !string.IsNullOrEmpty(name))
            {
                // Only entries whose name starts with Heureka.cz and that have a CATEGORY_ID are
                // kept. The id only decides inclusion, and the full name serves as both text and
                // value.
                list.Add(new SelectListItem { Text = fullname, Value = fullname });
            }

            // Projdi vnořené kategorie!
            foreach (var child in element.Elements("CATEGORY"))
            {
                // The current element is added before recursion, so each parent appears before its
                // children.
                ParseCategoryRecursive(child, list);
            }
        }
    }
}
