/*
 * Works like the category widget, but for the product edit page. It uses the ProductModel id to
 * reload the product and reads the product's saved Zbozi.cz category attribute. It flags the
 * matching item in the Zbozi.cz category list before putting the list into ViewData for the
 * product view.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Components;

public class ZboziCzCategoryAdminViewComponent : NopViewComponent
{
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IZboziCzCategoryService _zboziCategoryService;
    private readonly IProductService _productService;

    public ZboziCzCategoryAdminViewComponent(
        IGenericAttributeService genericAttributeService,
        IZboziCzCategoryService zboziCategoryService,
        IProductService productService)
    {
        _genericAttributeService = genericAttributeService;
        _zboziCategoryService = zboziCategoryService;
        _productService = productService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object? additionalData)
    {
        if (additionalData is not ProductModel model)
        {
            return Content("No product model");
        }

        // The model id is looked up again so the attribute is read from the stored product entity.
        // An unknown id returns a text message.
        var product = await _productService.GetProductByIdAsync(model.Id);
        if (product == null)
        {
            return Content("Product not found");
        }

        // Products use their own attribute name, separate from the one read for categories.
        var selectedCategory = await _genericAttributeService.GetAttributeAsync<string>(
            product,
            ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName);

        var categories = await _zboziCategoryService.GetAllCategoriesAsync();

        foreach (var item in categories)
        {
            if (item.Value == selectedCategory)
            {
                item.Selected = true;
            }
        }

        ViewData["ZboziCzCategoryList"] = categories;

        return View("~/Plugins/Fendalia.Plugin.Misc.ZboziCzXMLFeed/Views/ZboziCzCategoryAdmin.cshtml");
    }
}
