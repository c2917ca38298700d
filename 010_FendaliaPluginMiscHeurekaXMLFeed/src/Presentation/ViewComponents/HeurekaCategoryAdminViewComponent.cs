/*
 * Renders the Heureka fields on the admin product edit page. It looks up the product behind the
 * ProductModel passed as widget data and reads three generic attributes stored on that product:
 * the category, the bazar flag and the disable-in-feed flag. It hands all three to a plugin view
 * through ViewData. The category dropdown is built from the list the Heureka category service
 * returns, with an empty-valued entry put first and the saved value marked selected.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.ViewComponents;

public class HeurekaCategoryAdminViewComponent : NopViewComponent
{
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IHeurekaCategoryService _heurekaCategoryService;
    private readonly IProductService _productService;

    public HeurekaCategoryAdminViewComponent(
        IGenericAttributeService genericAttributeService,
        IHeurekaCategoryService heurekaCategoryService,
        IProductService productService)
    {
        _genericAttributeService = genericAttributeService;
        _heurekaCategoryService = heurekaCategoryService;
        _productService = productService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Any other widget data type, including null, yields a short text result instead of the
        // view.
        if (additionalData is not ProductModel productModel)
            return Content("No product model");

        var product = await _productService.GetProductByIdAsync(productModel.Id);
        if (product == null)
            return Content("Product not found");

        // An unset attribute comes back as null, so no list item matches and none is marked
        // selected.
        var selectedCategory = await _genericAttributeService
            .GetAttributeAsync<string>(product, HeurekaXMLFeedDefaults.HeurekaProductCategoryAttributeName);

        var heurekaCategoryList = await _heurekaCategoryService.GetAllCategoriesAsync();
        // The empty-valued entry at index 0 lets the admin clear the choice, and it requires the
        // returned list to accept inserts.
        heurekaCategoryList.Insert(0, new SelectListItem { Text = "(Žádná)", Value = "" });
        
        foreach (var item in heurekaCategoryList)
        {
            // Items are matched by value, which the service sets to the full category name, so
            // items with equal names would all be marked selected.
            if (item.Value == selectedCategory)
                item.Selected = true;
        }

        ViewData["HeurekaCategoryList"] = heurekaCategoryList;

        var heurekaProductBazar = await _genericAttributeService
            .GetAttributeAsync<bool>(product, HeurekaXMLFeedDefaults.HeurekaProductBazarAttributeName, defaultValue: false);
        ViewData["HeurekaProductBazar"] = heurekaProductBazar;

        var heurekaProductDisableInFeed = await _genericAttributeService
            .GetAttributeAsync<bool>(product, HeurekaXMLFeedDefaults.HeurekaProductDisableInFeedAttributeName, defaultValue: false);
        ViewData["HeurekaProductDisableInFeed"] = heurekaProductDisableInFeed;

        return View("~" + HeurekaXMLFeedDefaults.PluginPath + "Presentation/Views/HeurekaCategoryAdmin.cshtml");
    }
}
