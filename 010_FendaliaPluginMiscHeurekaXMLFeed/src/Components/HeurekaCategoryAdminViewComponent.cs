/*
 * Renders the Heureka category picker on the product admin page. The widget's additionalData must
 * be the admin ProductModel, whose id is used to reload the product entity. That entity's generic
 * attribute holds the chosen Heureka category value. The full option list from
 * IHeurekaCategoryService is flagged where it matches that value and handed to the view through
 * ViewData.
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
public class HeurekaCategoryAdminViewComponent : NopViewComponent
{
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IHeurekaCategoryService _heurekaCategoryService;
    private readonly IProductService _productService;

    public HeurekaCategoryAdminViewComponent(IGenericAttributeService genericAttributeService,
                                             IHeurekaCategoryService heurekaCategoryService,
                                             IProductService productService)
    {
        _genericAttributeService = genericAttributeService;
        _heurekaCategoryService = heurekaCategoryService;
        _productService = productService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Any other payload, including null, produces a visible plain-text message instead of the
        // picker.
        if (additionalData is not ProductModel model)
        {
            return Content("No product model");
        }

        var product = await _productService.GetProductByIdAsync(model.Id);
        if (product == null)
        {
            return Content("Product not found");
        }

        var selectedCategory = await _genericAttributeService.GetAttributeAsync<string>(product, HeurekaXMLFeedDefaults.HeurekaProductCategoryAttributeName);
        var categories = await _heurekaCategoryService.GetAllCategoriesAsync();

        foreach (var category in categories)
        {
            // Exact, case-sensitive string comparison, so every option whose Value equals the
            // stored text is marked selected.
            if (category.Value == selectedCategory)
            {
                category.Selected = true;
            }
        }

        // HeurekaCategoryAdmin.cshtml reads the list under this key, so the key and the view must
        // stay in step.
        ViewData["HeurekaCategoryList"] = categories;

        return View("~/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/Views/HeurekaCategoryAdmin.cshtml");
    }
}
