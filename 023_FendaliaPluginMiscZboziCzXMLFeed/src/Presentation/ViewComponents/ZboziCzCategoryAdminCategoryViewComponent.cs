/*
 * Admin widget for the category edit page that lets a Zbozi.cz category be chosen for a store
 * category. InvokeAsync accepts only a CategoryModel whose category still exists, reads the value
 * stored on that category as a generic attribute, downloads the Zbozi.cz category list, adds an
 * empty choice at the top, marks the stored value as selected and hands the list to the Razor view
 * through ViewData.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.ViewComponents
{
    public class ZboziCzCategoryAdminCategoryViewComponent : NopViewComponent
    {
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly ICategoryService _categoryService;
        private readonly IZboziCzCategoryService _zboziCzCategoryService;

        public ZboziCzCategoryAdminCategoryViewComponent(
            IGenericAttributeService genericAttributeService,
            ICategoryService categoryService,
            IZboziCzCategoryService zboziCzCategoryService)
        {
            _genericAttributeService = genericAttributeService;
            _categoryService = categoryService;
            _zboziCzCategoryService = zboziCzCategoryService;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (additionalData is not CategoryModel model)
                return Content("No category model");

            var category = await _categoryService.GetCategoryByIdAsync(model.Id);
            if (category == null)
                return Content("Category not found");

            // Null when nothing has been saved for this category; then no item matches below, not
            // even the empty first option, whose Value is "".
            var selectedValue = await _genericAttributeService.GetAttributeAsync<string>(category, ZboziCzXMLFeedDefaults.ZboziCzCategoryCategoryAttributeName);

            var categories = await _zboziCzCategoryService.GetAllCategoriesAsync();
            // The empty option with Value "" goes at position 0 so the dropdown always offers a
            // way to choose no Zbozi.cz category.
            categories.Insert(0, new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem
            {
                Text = "(Žádná)",
                Value = ""
            });

            foreach (var item in categories)
            {
                // Exact, case-sensitive comparison against Value, which the category service fills
                // with the category text; every item with an equal Value is marked.
                if (item.Value == selectedValue)
                    item.Selected = true;
            }

            ViewData["ZboziCzCategoryList"] = categories;

            return View("~/Plugins/Fendalia.Plugin.Misc.ZboziCzXMLFeed/Presentation/Views/ZboziCzCategoryAdminCategory.cshtml");
        }
    }
}
