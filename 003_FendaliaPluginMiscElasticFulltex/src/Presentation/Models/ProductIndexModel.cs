/*
 * Flat model of one product holding its id, name, description, Sku, SeName, decimal Price and a
 * separate NameSuggest string, with no nested objects.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Enums;
using Microsoft.AspNetCore.Http.HttpResults;
using Nest;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Models
{
    public class ProductIndexModel
    {
        public int ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Sku { get; set; }
        public string SeName { get; set; }
        public decimal Price { get; set; }
        public string NameSuggest { get; set; }
    }
}
