// Stand-in for the shop host's catalog services: products and categories.
using System.Net;
using System.Xml.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Shipping.Date;
using Nop.Services.Stores;
using Nop.Services.Vendors;

namespace Nop.Services.Catalog;

public interface IProductService
{
    Task<Product> GetProductByIdAsync(int productId);
    Task<Product> GetProductBySkuAsync(string sku);
    Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);
    Task InsertProductAsync(Product product);
    Task UpdateProductAsync(Product product);
    Task DeleteProductAsync(Product product);
    /// <summary>
    /// Unlike the host's search, this stub ignores the manufacturer, vendor, warehouse, featured,
    /// tag, language and specification filters, and it does not look in manufacturer part numbers
    /// or product tags. The host filters on all of these.
    /// </summary>
    Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int>? categoryIds = null,
        IList<int>? manufacturerIds = null, int storeId = 0, int vendorId = 0, int warehouseId = 0, ProductType? productType = null,
        bool visibleIndividuallyOnly = false, bool excludeFeaturedProducts = false, decimal? priceMin = null, decimal? priceMax = null,
        int productTagId = 0, string? keywords = null, bool searchDescriptions = false, bool searchManufacturerPartNumber = true,
        bool searchSku = true, bool searchProductTags = false, int languageId = 0, IList<SpecificationAttributeOption>? filteredSpecOptions = null,
        ProductSortingEnum orderBy = ProductSortingEnum.Position, bool showHidden = false, bool? overridePublished = null);
}

public partial class ProductService : IProductService
{
    protected readonly CatalogSettings _catalogSettings;
    protected readonly IAclService _aclService;
    protected readonly IRepository<Product> _productRepository;
    protected readonly IRepository<ProductCategory> _productCategoryRepository;
    protected readonly IStoreMappingService _storeMappingService;
    protected readonly IWorkContext _workContext;

    /// <summary>
    /// Only six of the injected services are kept; the others are accepted so the host's
    /// constructor shape still resolves, and nothing in this stub uses them.
    /// </summary>
    public ProductService(CatalogSettings catalogSettings,
        CommonSettings commonSettings,
        IAclService aclService,
        ICustomerService customerService,
        IDateRangeService dateRangeService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        IProductAttributeParser productAttributeParser,
        IProductAttributeService productAttributeService,
        IRepository<Category> categoryRepository,
        IRepository<CrossSellProduct> crossSellProductRepository,
        IRepository<DiscountProductMapping> discountProductMappingRepository,
        IRepository<LocalizedProperty> localizedPropertyRepository,
        IRepository<Manufacturer> manufacturerRepository,
        IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductAttributeMapping> productAttributeMappingRepository,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<ProductManufacturer> productManufacturerRepository,
        IRepository<ProductPicture> productPictureRepository,
        IRepository<ProductProductTagMapping> productProductTagMappingRepository,
        IRepository<ProductReview> productReviewRepository,
        IRepository<ProductReviewHelpfulness> productReviewHelpfulnessRepository,
        IRepository<ProductSpecificationAttribute> productSpecificationAttributeRepository,
        IRepository<ProductTag> productTagRepository,
        IRepository<ProductVideo> productVideoRepository,
        IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository,
        IRepository<RelatedProduct> relatedProductRepository,
        IRepository<Shipment> shipmentRepository,
        IRepository<StockQuantityHistory> stockQuantityHistoryRepository,
        IRepository<TierPrice> tierPriceRepository,
        ISearchPluginManager searchPluginManager,
        IStaticCacheManager staticCacheManager,
        IStoreService storeService,
        IVendorService vendorService,
        IStoreMappingService storeMappingService,
        IWorkContext workContext,
        LocalizationSettings localizationSettings)
    {
        _catalogSettings = catalogSettings;
        _aclService = aclService;
        _productRepository = productRepository;
        _productCategoryRepository = productCategoryRepository;
        _storeMappingService = storeMappingService;
        _workContext = workContext;
    }

    public virtual Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

    /// <summary>
    /// The product (not deleted) with the SKU; null when none.
    /// </summary>
    public virtual Task<Product> GetProductBySkuAsync(string sku)
    {
        sku = sku?.Trim() ?? string.Empty;
        return Task.FromResult(string.IsNullOrEmpty(sku) ? null! : _productRepository.Table.OrderBy(p => p.Id).FirstOrDefault(p => !p.Deleted && p.Sku == sku)!);
    }

    public virtual Task<IList<Product>> GetProductsByIdsAsync(int[] productIds) =>
        _productRepository.GetAllAsync(query => query.Where(p => productIds.Contains(p.Id)));

    public virtual Task InsertProductAsync(Product product) => _productRepository.InsertAsync(product);

    public virtual Task UpdateProductAsync(Product product) => _productRepository.UpdateAsync(product);

    public virtual Task DeleteProductAsync(Product product) => _productRepository.DeleteAsync(product);

    /// <summary>
    /// The host's own search: the keywords are looked for in the name (and the descriptions and
    /// SKU when asked), among the products the store and the customer may see.
    /// </summary>
    public virtual async Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int>? categoryIds = null,
        IList<int>? manufacturerIds = null, int storeId = 0, int vendorId = 0, int warehouseId = 0, ProductType? productType = null,
        bool visibleIndividuallyOnly = false, bool excludeFeaturedProducts = false, decimal? priceMin = null, decimal? priceMax = null,
        int productTagId = 0, string? keywords = null, bool searchDescriptions = false, bool searchManufacturerPartNumber = true,
        bool searchSku = true, bool searchProductTags = false, int languageId = 0, IList<SpecificationAttributeOption>? filteredSpecOptions = null,
        ProductSortingEnum orderBy = ProductSortingEnum.Position, bool showHidden = false, bool? overridePublished = null)
    {
        var inCategories = categoryIds?.Any(id => id > 0) == true
            ? _productCategoryRepository.Table.Where(pc => categoryIds.Contains(pc.CategoryId)).Select(pc => pc.ProductId).ToHashSet()
            : null;
        bool Contains(string? text) => text?.Contains(keywords!, StringComparison.InvariantCultureIgnoreCase) == true;
        var published = overridePublished ?? (showHidden ? null : true);
        var candidates = _productRepository.Table.AsEnumerable().Where(p => !p.Deleted && (published == null || p.Published == published))
            .Where(p => !visibleIndividuallyOnly || p.VisibleIndividually)
            .Where(p => productType == null || p.ProductType == productType)
            .Where(p => inCategories == null || inCategories.Contains(p.Id))
            .Where(p => (priceMin == null || p.Price >= priceMin) && (priceMax == null || p.Price <= priceMax))
            .Where(p => string.IsNullOrWhiteSpace(keywords) || Contains(p.Name) || (searchSku && Contains(p.Sku)) ||
                        (searchDescriptions && (Contains(p.ShortDescription) || Contains(p.FullDescription))))
            .ToList();
        var products = new List<Product>();
        foreach (var product in candidates)
            if ((storeId == 0 || await _storeMappingService.AuthorizeAsync(product, storeId)) && (showHidden || await _aclService.AuthorizeAsync(product)))
                products.Add(product);
        IEnumerable<Product> sorted = orderBy switch
        {
            ProductSortingEnum.NameAsc => products.OrderBy(p => p.Name),
            ProductSortingEnum.NameDesc => products.OrderByDescending(p => p.Name),
            ProductSortingEnum.PriceAsc => products.OrderBy(p => p.Price),
            ProductSortingEnum.PriceDesc => products.OrderByDescending(p => p.Price),
            ProductSortingEnum.CreatedOn => products.OrderByDescending(p => p.CreatedOnUtc),
            _ => products.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id)
        };
        return new PagedList<Product>(sorted.ToList(), pageIndex, pageSize);
    }
}

public interface IProductAttributeParser
{
    string AddProductAttribute(string attributesXml, ProductAttributeMapping productAttributeMapping, string value);
}

/// <summary>
/// The attributes chosen for a cart item or order line, kept as XML:
/// &lt;Attributes&gt;&lt;ProductAttribute ID="mapping id"&gt;&lt;ProductAttributeValue&gt;&lt;Value&gt;value id&lt;/Value&gt;...
/// </summary>
public partial class ProductAttributeParser : IProductAttributeParser
{
    public virtual string AddProductAttribute(string attributesXml, ProductAttributeMapping productAttributeMapping, string value)
    {
        var root = string.IsNullOrEmpty(attributesXml) ? new XElement("Attributes") : XElement.Parse(attributesXml);
        var attribute = root.Elements("ProductAttribute").FirstOrDefault(a => (int?)a.Attribute("ID") == productAttributeMapping.Id);
        if (attribute == null)
            root.Add(attribute = new XElement("ProductAttribute", new XAttribute("ID", productAttributeMapping.Id)));
        attribute.Add(new XElement("ProductAttributeValue", new XElement("Value", value)));
        return root.ToString(SaveOptions.DisableFormatting);
    }
}

public interface IProductAttributeService
{
    Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId);
    Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId);
    Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId);
}

public partial class ProductAttributeService : IProductAttributeService
{
    private readonly IRepository<ProductAttribute> _productAttributeRepository;
    private readonly IRepository<ProductAttributeMapping> _productAttributeMappingRepository;
    private readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;

    public ProductAttributeService(IRepository<ProductAttribute> productAttributeRepository,
        IRepository<ProductAttributeMapping> productAttributeMappingRepository, IRepository<ProductAttributeValue> productAttributeValueRepository)
    {
        _productAttributeRepository = productAttributeRepository;
        _productAttributeMappingRepository = productAttributeMappingRepository;
        _productAttributeValueRepository = productAttributeValueRepository;
    }

    public virtual Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId) => _productAttributeRepository.GetByIdAsync(productAttributeId);

    public virtual Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId) =>
        _productAttributeMappingRepository.GetAllAsync(query => query.Where(m => m.ProductId == productId).OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id));

    public virtual Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId) =>
        _productAttributeValueRepository.GetAllAsync(query => query.Where(v => v.ProductAttributeMappingId == productAttributeMappingId).OrderBy(v => v.DisplayOrder).ThenBy(v => v.Id));
}

/// <summary>
/// Search plugins of the host; the parts name it in the product service's constructor only.
/// </summary>
public interface ISearchPluginManager
{
}

public partial class SearchPluginManager : ISearchPluginManager
{
}

public interface ICategoryService
{
    Task<Category> GetCategoryByIdAsync(int categoryId);
    /// <summary>
    /// The storeId is ignored and no ACL check is made here, and the result is ordered flat by
    /// parent, display order and id. The host filters by store mapping and ACL when hidden items
    /// are excluded, and returns the categories sorted as a tree.
    /// </summary>
    Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false);
    Task InsertCategoryAsync(Category category);
    Task UpdateCategoryAsync(Category category);
    Task DeleteCategoryAsync(Category category);
    Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
    Task InsertProductCategoryAsync(ProductCategory productCategory);
    /// <summary>
    /// The breadcrumb here only checks deleted and published flags and stops on a repeated
    /// category. The host also drops categories the customer's ACL or the current store does not
    /// allow.
    /// </summary>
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

    public virtual Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false) =>
        _categoryRepository.GetAllAsync(query => query.Where(c => !c.Deleted && (showHidden || c.Published))
            .OrderBy(c => c.ParentCategoryId).ThenBy(c => c.DisplayOrder).ThenBy(c => c.Id));

    public virtual Task InsertCategoryAsync(Category category) => _categoryRepository.InsertAsync(category);

    public virtual Task UpdateCategoryAsync(Category category) => _categoryRepository.UpdateAsync(category);

    public virtual Task DeleteCategoryAsync(Category category) => _categoryRepository.DeleteAsync(category);

    public virtual Task InsertProductCategoryAsync(ProductCategory productCategory) => _productCategoryRepository.InsertAsync(productCategory);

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
    /// <summary>
    /// The customer, the store, the quantity and the includeDiscounts flag are ignored in this
    /// stub, and the result is always the product price plus the additional charge. The host
    /// applies tier prices by quantity and customer role, and discounts when includeDiscounts is
    /// true.
    /// </summary>
    Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Nop.Core.Domain.Discounts.Discount> appliedDiscounts)> GetFinalPriceAsync(
        Product product, Nop.Core.Domain.Customers.Customer customer, Nop.Core.Domain.Stores.Store store, decimal additionalCharge = 0,
        bool includeDiscounts = true, int quantity = 1);
}

public partial class PriceCalculationService : IPriceCalculationService
{
    public PriceCalculationService(CatalogSettings catalogSettings, Nop.Core.Domain.Directory.CurrencySettings currencySettings,
        ICategoryService categoryService, Nop.Services.Directory.ICurrencyService currencyService, Nop.Services.Customers.ICustomerService customerService,
        Nop.Services.Discounts.IDiscountService discountService, IManufacturerService manufacturerService, IProductAttributeParser productAttributeParser,
        IProductService productService, IStaticCacheManager staticCacheManager)
    {
    }

    /// <summary>
    /// The product's price in the primary currency, with the additional charge; the host stand-in
    /// has no discounts.
    /// </summary>
    public virtual Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Nop.Core.Domain.Discounts.Discount> appliedDiscounts)> GetFinalPriceAsync(
        Product product, Nop.Core.Domain.Customers.Customer customer, Nop.Core.Domain.Stores.Store store, decimal additionalCharge = 0,
        bool includeDiscounts = true, int quantity = 1) =>
        GetFinalPriceAsync(product, customer, store, null, additionalCharge, includeDiscounts, quantity);

    /// <summary>
    /// The same with a price that replaces the product's own (null keeps it).
    /// </summary>
    public virtual Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal discountAmount, List<Nop.Core.Domain.Discounts.Discount> discounts)> GetFinalPriceAsync(
        Product product, Nop.Core.Domain.Customers.Customer customer, Nop.Core.Domain.Stores.Store store, decimal? overriddenProductPrice,
        decimal additionalCharge = 0, bool includeDiscounts = true, int quantity = 1, DateTime? rentalStartDate = null, DateTime? rentalEndDate = null)
    {
        var price = (overriddenProductPrice ?? product.Price) + additionalCharge;
        return Task.FromResult((price, price, 0m, new List<Nop.Core.Domain.Discounts.Discount>()));
    }

    /// <summary>
    /// The currency argument is ignored here, and every value is rounded to two places with
    /// midpoints away from zero. The host rounds by the rounding type of the given currency, or of
    /// the working currency when none is given.
    /// </summary>
    public virtual Task<decimal> RoundPriceAsync(decimal value, Nop.Core.Domain.Directory.Currency? currency = null) =>
        Task.FromResult(Math.Round(value, 2, MidpointRounding.AwayFromZero));
}

/// <summary>
/// This interface and its class are empty in this stub, whereas the host's price formatter formats
/// prices as display strings.
/// </summary>
public interface IPriceFormatter
{
}

public partial class PriceFormatter : IPriceFormatter
{
}

public interface IProductTagService
{
    Task<IList<ProductTag>> GetAllProductTagsByProductIdAsync(int productId);
}

public partial class ProductTagService : IProductTagService
{
    private readonly IRepository<ProductTag> _productTagRepository;
    private readonly IRepository<ProductProductTagMapping> _productProductTagMappingRepository;

    public ProductTagService(IRepository<ProductTag> productTagRepository, IRepository<ProductProductTagMapping> productProductTagMappingRepository)
    {
        _productTagRepository = productTagRepository;
        _productProductTagMappingRepository = productProductTagMappingRepository;
    }

    public virtual Task<IList<ProductTag>> GetAllProductTagsByProductIdAsync(int productId)
    {
        var ids = _productProductTagMappingRepository.Table.Where(m => m.ProductId == productId).Select(m => m.ProductTagId).ToList();
        return _productTagRepository.GetAllAsync(query => query.Where(t => ids.Contains(t.Id)).OrderBy(t => t.Name));
    }
}

public interface IProductAttributeFormatter
{
    /// <summary>
    /// Only the names of chosen predefined values are listed here. The host's formatter can also
    /// render attribute prices, gift card details and customer-entered text, controlled by flags
    /// this stub does not take.
    /// </summary>
    Task<string> FormatAttributesAsync(Product product, string attributesXml);
}

/// <summary>
/// Chosen attributes for display (the parser's XML): "Name: value" for each value of the
/// product's attributes, HTML-encoded, joined by "&lt;br /&gt;".
/// </summary>
public partial class ProductAttributeFormatter : IProductAttributeFormatter
{
    private readonly IProductAttributeService _productAttributeService;

    public ProductAttributeFormatter(IProductAttributeService productAttributeService)
    {
        _productAttributeService = productAttributeService;
    }

    public virtual async Task<string> FormatAttributesAsync(Product product, string attributesXml)
    {
        var lines = new List<string>();
        var chosen = string.IsNullOrEmpty(attributesXml) ? [] : XElement.Parse(attributesXml).Elements("ProductAttribute").ToList();
        foreach (var mapping in await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id))
        {
            var valueIds = chosen.Where(a => (int?)a.Attribute("ID") == mapping.Id).Elements("ProductAttributeValue").Select(v => v.Element("Value")?.Value).ToList();
            var name = (await _productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId)).Name;
            foreach (var value in (await _productAttributeService.GetProductAttributeValuesAsync(mapping.Id)).Where(v => valueIds.Contains(v.Id.ToString())))
                lines.Add($"{WebUtility.HtmlEncode(name)}: {WebUtility.HtmlEncode(value.Name)}");
        }
        return string.Join("<br />", lines);
    }
}

public interface ISpecificationAttributeService
{
    Task<IPagedList<SpecificationAttribute>> GetSpecificationAttributesAsync(int pageIndex = 0, int pageSize = int.MaxValue);
}

public partial class SpecificationAttributeService : ISpecificationAttributeService
{
    private readonly IRepository<SpecificationAttribute> _specificationAttributeRepository;

    public SpecificationAttributeService(IRepository<SpecificationAttribute> specificationAttributeRepository)
    {
        _specificationAttributeRepository = specificationAttributeRepository;
    }

    public virtual Task<IPagedList<SpecificationAttribute>> GetSpecificationAttributesAsync(int pageIndex = 0, int pageSize = int.MaxValue) =>
        _specificationAttributeRepository.Table.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToPagedListAsync(pageIndex, pageSize);
}

public interface IManufacturerService
{
    Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
    /// <summary>
    /// Like the category lookups, this checks only the manufacturer's deleted and published flags.
    /// The host also applies ACL and store mapping when hidden items are excluded.
    /// </summary>
    Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false);
}

public partial class ManufacturerService : IManufacturerService
{
    private readonly IRepository<Manufacturer> _manufacturerRepository;
    private readonly IRepository<ProductManufacturer> _productManufacturerRepository;

    public ManufacturerService(IRepository<Manufacturer> manufacturerRepository, IRepository<ProductManufacturer> productManufacturerRepository)
    {
        _manufacturerRepository = manufacturerRepository;
        _productManufacturerRepository = productManufacturerRepository;
    }

    public virtual Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => _manufacturerRepository.GetByIdAsync(manufacturerId);

    public virtual Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false)
    {
        var shown = _manufacturerRepository.Table.Where(m => !m.Deleted && (showHidden || m.Published)).Select(m => m.Id).ToList();
        return _productManufacturerRepository.GetAllAsync(query => query.Where(pm => pm.ProductId == productId && shown.Contains(pm.ManufacturerId))
            .OrderBy(pm => pm.DisplayOrder).ThenBy(pm => pm.Id));
    }
}
