/*
 * Renders the Heureka category picker on the category admin page, following the same steps as the
 * product picker. The admin CategoryModel passed as additionalData identifies the category entity.
 * Its own generic attribute, stored under a name separate from the product one, holds the chosen
 * Heureka value. Options from IHeurekaCategoryService are flagged where their Value equals it and
 * passed to HeurekaCategoryAdminCategory.cshtml via ViewData.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Components;

/// <summary>
/// Represents the view component for Herurek Category administration setting.
/// </summary>
public class HeurekaCategoryOnCategoryAdminViewComponent : NopViewComponent
{
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly ICategoryService _categoryService;
    private readonly IHeurekaCategoryService _heurekaCategoryService;


    public HeurekaCategoryOnCategoryAdminViewComponent(IGenericAttributeService genericAttributeService,
                                             ICategoryService categoryService,
                                             IHeurekaCategoryService heurekaCategoryService)
    {
        _genericAttributeService = genericAttributeService;
        _categoryService = categoryService;
        _heurekaCategoryService = heurekaCategoryService;
    }
    
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Unlike the product picker, a wrong payload or a missing category renders empty content,
        // so the widget silently shows nothing.
        if (additionalData is not CategoryModel model)
        {
            return Content("");
        }

        var category = await _categoryService.GetCategoryByIdAsync(model.Id);
        if (category == null)
        {
            return Content("");
        }

        var selectedCategory = await _genericAttributeService.GetAttributeAsync<string>(category, HeurekaXMLFeedDefaults.HeurekaCategoryCategoryAttributeName);
        var categories = await _heurekaCategoryService.GetAllCategoriesAsync();

        foreach (var categoryItem in categories)
        {
            // Case-sensitive string equality; each option carrying the stored value is marked
            // selected.
            if (categoryItem.Value == selectedCategory)
            {
                categoryItem.Selected = true;
            }
        }

        // Same ViewData key as the product picker, read here by the category view.
        ViewData["HeurekaCategoryList"] = categories;

        return View("~/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/Views/HeurekaCategoryAdminCategory.cshtml");
    }

  
}
