/*
 * Holds one favorite product for display: its ID, name, SEO name, thumbnail URL, raw image bytes
 * and top-level category.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.HomePageFavorites.Presentation.Models
{
    public class HomePageFavoritesModel
    {
        public int Id { get; set; }
        public byte[] PictureBinary { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string Thumbnail { get; set; }
        /// <summary>
        /// The view component sets 0 here, not null, when no category resolves.
        /// </summary>
        public int? CategoryID { get; set; }
        public string CategoryName { get; set; } = string.Empty;
    }
}
