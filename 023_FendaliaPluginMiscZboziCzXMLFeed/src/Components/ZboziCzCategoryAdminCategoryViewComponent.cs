/*
 * Admin widget for the category edit page. It takes the page's CategoryModel, reloads the stored
 * category by id, and reads the Zbozi.cz category value saved on it as a generic attribute. It
 * then marks the matching entry in the full Zbozi.cz category list. The list goes to a fixed
 * plugin view through ViewData under the key ZboziCzCategoryList.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Components;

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

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object? additionalData)
    {
        // Any other payload, including null, returns a plain text message instead of the view.
        if (additionalData is not CategoryModel model)
        {
            return Content("No category model");
        }

        var category = await _categoryService.GetCategoryByIdAsync(model.Id);
        if (category == null)
        {
            return Content("Category not found");
        }

        var selectedValue = await _genericAttributeService.GetAttributeAsync<string>(
            category,
            ZboziCzXMLFeedDefaults.ZboziCzCategoryCategoryAttributeName);

        var categories = await _zboziCzCategoryService.GetAllCategoriesAsync();

        foreach (var item in categories)
        {
            // This is an exact, case-sensitive string match against the stored attribute. If a
            // value repeats in the list, each entry with that value is marked as selected.
            if (item.Value == selectedValue)
            {
                item.Selected = true;
            }
        }

        ViewData["ZboziCzCategoryList"] = categories;

        return View("~/Plugins/Fendalia.Plugin.Misc.ZboziCzXMLFeed/Views/ZboziCzCategoryAdminCategory.cshtml");
    }
}
