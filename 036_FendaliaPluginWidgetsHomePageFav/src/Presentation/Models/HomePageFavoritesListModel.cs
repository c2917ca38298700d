/*
 * Wraps the entries handed to the public favorites view. The list starts empty rather than null,
 * so an empty wishlist renders without null checks.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.HomePageFavorites.Presentation.Models
{
    public class HomePageFavoritesListModel
    {
        public List<HomePageFavoritesModel> Products { get; set; } = new List<HomePageFavoritesModel>();
    }
}
