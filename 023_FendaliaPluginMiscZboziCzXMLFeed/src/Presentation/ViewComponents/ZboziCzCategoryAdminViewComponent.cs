/*
 * Admin widget for the product edit page that lets a Zbozi.cz category be chosen for a single
 * product. InvokeAsync accepts only a ProductModel for a product that still exists, reads the
 * product's stored category text from a generic attribute, fetches the full Zbozi.cz category
 * list, puts an empty choice first, marks every entry whose Value equals the stored text and
 * passes the list to its view in ViewData.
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

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (additionalData is not ProductModel model)
                return Content("No product model");

            var product = await _productService.GetProductByIdAsync(model.Id);
            if (product == null)
                return Content("Product not found");

            // Read under ZboziCzProductCategoryAttributeName; returns null when nothing is stored,
            // which leaves every item unselected.
            var selectedCategory = await _genericAttributeService
                .GetAttributeAsync<string>(product, ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName);

            // Each call downloads the list again over HTTP through the category service, and a
            // network or JSON error from it is not caught here.
            var categories = await _zboziCategoryService.GetAllCategoriesAsync();

            categories.Insert(0, new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem
            {
                Text = "(Žádná)",
                Value = ""
            });

            foreach (var item in categories)
            {
                if (item.Value == selectedCategory)
                    item.Selected = true;
            }

            ViewData["ZboziCzCategoryList"] = categories;

            return View("~/Plugins/Fendalia.Plugin.Misc.ZboziCzXMLFeed/Presentation/Views/ZboziCzCategoryAdmin.cshtml");
        }
    }
}
