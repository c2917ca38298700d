/*
 * Does for the admin category edit page what the product widget does for products. It loads the
 * category behind the CategoryModel given as widget data and reads its stored Heureka category and
 * its disable-in-feed flag from generic attributes. It then passes a dropdown list and the flag to
 * a plugin view via ViewData.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.ViewComponents
{
    public class HeurekaCategoryOnCategoryAdminViewComponent : NopViewComponent
    {
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly ICategoryService _categoryService;
        private readonly IHeurekaCategoryService _heurekaCategoryService;

        public HeurekaCategoryOnCategoryAdminViewComponent(
            IGenericAttributeService genericAttributeService,
            ICategoryService categoryService,
            IHeurekaCategoryService heurekaCategoryService)
        {
            _genericAttributeService = genericAttributeService;
            _categoryService = categoryService;
            _heurekaCategoryService = heurekaCategoryService;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // A wrong data type or a missing category renders empty content, so nothing shows on
            // the page.
            if (additionalData is not CategoryModel categoryModel)
                return Content("");

            var category = await _categoryService.GetCategoryByIdAsync(categoryModel.Id);
            if (category == null)
                return Content("");

            // This is null when never saved, and then neither the placeholder nor any downloaded
            // item is marked selected.
            var selected = await _genericAttributeService
                .GetAttributeAsync<string>(category, HeurekaXMLFeedDefaults.HeurekaCategoryCategoryAttributeName);

            var heurekaCategories = await _heurekaCategoryService.GetAllCategoriesAsync();
            // A placeholder with an empty value goes first so the stored mapping can be cleared.
            heurekaCategories.Insert(0, new SelectListItem { Text = "(Žádná)", Value = "" });
            foreach (var c in heurekaCategories)
            {
                if (c.Value == selected)
                    c.Selected = true;
            }

            ViewData["HeurekaCategoryList"] = heurekaCategories;

            // Defaults to false, so a category that has never been edited shows the flag as unset.
            var disableInFeed = await _genericAttributeService
                .GetAttributeAsync<bool>(category, HeurekaXMLFeedDefaults.HeurekaCategoryDisableInFeedAttributeName, defaultValue: false);

            ViewData["HeurekaCategoryDisableInFeed"] = disableInFeed;

            return View("~" + HeurekaXMLFeedDefaults.PluginPath + "Presentation/Views/HeurekaCategoryAdminCategory.cshtml");
        }
    }
}
