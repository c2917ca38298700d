// Stand-in for the shop host's catalog services: products and categories.
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

public interface IProductService
{
    Task<Product> GetProductByIdAsync(int productId);
}

public partial class ProductService : IProductService
{
    protected readonly IRepository<Product> _productRepository;

    public ProductService(IRepository<Product> productRepository)
    {
        _productRepository = productRepository;
    }

    public virtual Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);
}

public interface ICategoryService
{
    Task<Category> GetCategoryByIdAsync(int categoryId);
    Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
    Task<IList<Category>> GetCategoryBreadCrumbAsync(Category category, IList<Category>? allCategories = null, bool showHidden = false);
}

public partial class CategoryService : ICategoryService
{
    private readonly IRepository<Category> _categoryRepository;
    private readonly IRepository<ProductCategory> _productCategoryRepository;

    public CategoryService(IRepository<Category> categoryRepository, IRepository<ProductCategory> productCategoryRepository)
    {
        _categoryRepository = categoryRepository;
        _productCategoryRepository = productCategoryRepository;
    }

    public virtual Task<Category> GetCategoryByIdAsync(int categoryId) => _categoryRepository.GetByIdAsync(categoryId);

    public virtual Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false)
    {
        var categories = _categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published)).Select(c => c.Id).ToList();
        return _productCategoryRepository.GetAllAsync(query => query
            .Where(pc => pc.ProductId == productId && categories.Contains(pc.CategoryId))
            .OrderBy(pc => pc.DisplayOrder).ThenBy(pc => pc.Id));
    }

    /// <summary>
    /// The category and its parents, the top-level category first.
    /// </summary>
    public virtual Task<IList<Category>> GetCategoryBreadCrumbAsync(Category category, IList<Category>? allCategories = null, bool showHidden = false)
    {
        var all = allCategories ?? _categoryRepository.Table.ToList();
        var result = new List<Category>();
        for (var current = category; current != null && !current.Deleted && (showHidden || current.Published) && !result.Contains(current);
             current = all.FirstOrDefault(c => c.Id == current.ParentCategoryId))
            result.Insert(0, current);
        return Task.FromResult<IList<Category>>(result);
    }
}

public interface IPriceCalculationService
{
    Task<decimal> RoundPriceAsync(decimal value, Nop.Core.Domain.Directory.Currency? currency = null);
}

public partial class PriceCalculationService : IPriceCalculationService
{
    public virtual Task<decimal> RoundPriceAsync(decimal value, Nop.Core.Domain.Directory.Currency? currency = null) =>
        Task.FromResult(Math.Round(value, 2, MidpointRounding.AwayFromZero));
}

public interface IPriceFormatter
{
}

public partial class PriceFormatter : IPriceFormatter
{
}
