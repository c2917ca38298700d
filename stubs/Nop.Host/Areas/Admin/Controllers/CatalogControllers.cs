// The admin catalog pages: product and category lists and edit pages, where the parts' admin
// widgets show and whose saves raise the entity events the parts consume.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Catalog;

namespace Nop.Host.Areas.Admin.Controllers;

public class ProductController : BaseAdminController
{
    private readonly IProductService _productService;

    public ProductController(IProductService productService)
    {
        _productService = productService;
    }

    /// <summary>
    /// Hands the view the products themselves, hidden ones included and sorted by name;
    /// nopCommerce's List renders a search model instead and loads the rows by a separate
    /// data-table post.
    /// </summary>
    public async Task<IActionResult> List() =>
        View(await _productService.SearchProductsAsync(showHidden: true, orderBy: ProductSortingEnum.NameAsc));

    private static ProductModel ToModel(Product product) => new()
    {
        Id = product.Id, Name = product.Name, ShortDescription = product.ShortDescription, FullDescription = product.FullDescription,
        Sku = product.Sku, Price = product.Price, Published = product.Published
    };

    private static void Apply(ProductModel model, Product product)
    {
        product.Name = model.Name;
        product.ShortDescription = model.ShortDescription;
        product.FullDescription = model.FullDescription;
        product.Sku = model.Sku;
        product.Price = model.Price;
        product.Published = model.Published;
        product.UpdatedOnUtc = DateTime.UtcNow;
    }

    public IActionResult Create() => View("Edit", new ProductModel { Published = true });

    /// <summary>
    /// Saves with no permission or model-state check and always returns to the edit page;
    /// nopCommerce checks both and goes back to the list unless the admin chose to continue
    /// editing.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Create(ProductModel model)
    {
        var product = new Product { CreatedOnUtc = DateTime.UtcNow };
        Apply(model, product);
        await _productService.InsertProductAsync(product);
        return RedirectToAction(nameof(Edit), new { id = product.Id });
    }

    public async Task<IActionResult> Edit(int id)
    {
        var product = await _productService.GetProductByIdAsync(id);
        if (product == null || product.Deleted)
            return RedirectToAction(nameof(List));
        return View(ToModel(product));
    }

    [HttpPost]
    public async Task<IActionResult> Edit(ProductModel model)
    {
        var product = await _productService.GetProductByIdAsync(model.Id);
        if (product == null || product.Deleted)
            return RedirectToAction(nameof(List));
        Apply(model, product);
        await _productService.UpdateProductAsync(product);
        return RedirectToAction(nameof(Edit), new { id = product.Id });
    }

    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        var product = await _productService.GetProductByIdAsync(id);
        if (product != null)
            await _productService.DeleteProductAsync(product);
        return RedirectToAction(nameof(List));
    }
}

public class CategoryController : BaseAdminController
{
    private readonly ICategoryService _categoryService;

    public CategoryController(ICategoryService categoryService)
    {
        _categoryService = categoryService;
    }

    public async Task<IActionResult> List() => View(await _categoryService.GetAllCategoriesAsync(showHidden: true));

    public async Task<IActionResult> Edit(int id)
    {
        var category = await _categoryService.GetCategoryByIdAsync(id);
        if (category == null || category.Deleted)
            return RedirectToAction(nameof(List));
        return View(new CategoryModel
        {
            Id = category.Id, Name = category.Name, Description = category.Description, ParentCategoryId = category.ParentCategoryId,
            PictureId = category.PictureId, Published = category.Published
        });
    }

    [HttpPost]
    public async Task<IActionResult> Edit(CategoryModel model)
    {
        var category = await _categoryService.GetCategoryByIdAsync(model.Id);
        if (category == null || category.Deleted)
            return RedirectToAction(nameof(List));
        category.Name = model.Name;
        category.Description = model.Description;
        category.ParentCategoryId = model.ParentCategoryId;
        category.Published = model.Published;
        await _categoryService.UpdateCategoryAsync(category);
        return RedirectToAction(nameof(Edit), new { id = category.Id });
    }
}
