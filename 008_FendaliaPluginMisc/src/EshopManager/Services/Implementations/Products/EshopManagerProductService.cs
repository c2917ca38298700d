/*
 * Lists catalog products for the e-shop manager API and saves name and SKU edits to them. The
 * listing fetches one page of products, hidden ones included, and then fills in each DTO in three
 * passes. First, the ERP lock state from the product extender table clears the edit and delete
 * flags. Next, category links are joined to the names of non-deleted categories. Last, customer
 * roles come from the role service. An update checks the same lock first, compares trimmed values,
 * and saves only when something differs, returning errors as ResultModel messages.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Products;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Shared;
using Fendalia.Nop.Utils;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Logging;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Products;

public class EshopManagerProductService : IEshopManagerProductService
{
    /// <summary>
    /// Page size for the single search call; because only page 0 is requested, products beyond this
    /// count never appear in the listing.
    /// </summary>
    private const int MaxProductsLimit = 20_000;

    private readonly IProductService _productService;
    private readonly ILogger _logger;
    private readonly IRepository<ProductCategory> _productCategoryRepository;
    private readonly IRepository<Category> _categoryRepository;
    private readonly IRepository<AclRecord> _aclRecordRepository;
    private readonly IRepository<CustomerRole> _customerRoleRepository;
    private readonly IEshopManagerExternalErpEditabilityService _erpEditability;
    private readonly IEshopManagerRoleService _roleService;

    /// <summary>
    /// Table and column names handed to LoadLockedIdsAsync by both the listing and the update path,
    /// so both use the same lock lookup.
    /// </summary>
    public const string ProductExtenderTable = "FENDALIA_ProductExtender";
    public const string ProductExtenderProductIdCol = "NOPCProductID";
    public const string ProductExtenderErpIdCol = "ExternalID";

    public EshopManagerProductService(
        IProductService productService,
        ILogger logger,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<Category> categoryRepository,
        IRepository<AclRecord> aclRecordRepository,
        IRepository<CustomerRole> customerRoleRepository,
        IEshopManagerExternalErpEditabilityService erpEditability,
        IEshopManagerRoleService roleService)
    {
        _productService = productService;
        _logger = logger;
        _productCategoryRepository = productCategoryRepository;
        _categoryRepository = categoryRepository;
        _aclRecordRepository = aclRecordRepository;
        _customerRoleRepository = customerRoleRepository;
        _erpEditability = erpEditability;
        _roleService = roleService;
    }

    public async Task<List<ProductResponseModel>> GetProductsAsync()
    {
        var products = await _productService.SearchProductsAsync(
            pageIndex: 0,
            pageSize: MaxProductsLimit,
            showHidden: true);

        // Every DTO starts editable and deletable; the lock pass below is the only thing that
        // turns these flags off.
        var result = products
            .Select(p => new ProductResponseModel
            {
                Id = p.Id,
                SKUName = p.Name,
                SKUNumber = p.Sku,

                IsEditable = true,
                IsDeletable = true,

                IsSuccess = true
            })
            .ToList();

        // An empty catalog returns here, so no lock, category or role query runs with an empty id
        // list.
        if (result.Count == 0)
            return result;

        var productIds = result
            .Select(x => x.Id)
            .Distinct()
            .ToList();

        var lockedIds = await _erpEditability.LoadLockedIdsAsync(
            ProductExtenderTable,
            ProductExtenderProductIdCol,
            ProductExtenderErpIdCol,
            productIds);

        // Both flags are set from one value. For example, with locked ids {5}, product 5 gets
        // IsEditable and IsDeletable false and every other product gets true.
        if (lockedIds.Count > 0)
        {
            foreach (var dto in result)
            {
                var editableAndDeletable = !lockedIds.Contains(dto.Id);
                dto.IsEditable = editableAndDeletable;
                dto.IsDeletable = editableAndDeletable;
            }
        }

        // Products with no surviving category link keep Categories unset; if the load fails, the
        // map is empty and no DTO changes.
        var categoriesById = await LoadCategoriesByProductIdsAsync(productIds);

        if (categoriesById.Count > 0)
        {
            foreach (var dto in result)
            {
                if (categoriesById.TryGetValue(dto.Id, out var cats))
                    dto.Categories = cats;
            }
        }

        // Roles are looked up under the entity name "Product"; products without an entry keep
        // Roles unset.
        var rolesByProductId = await _roleService.LoadRolesByEntityIdsAsync("Product", productIds);

        if (rolesByProductId.Count > 0)
        {
            foreach (var dto in result)
            {
                if (rolesByProductId.TryGetValue(dto.Id, out var roles))
                    dto.Roles = roles;
            }
        }

        return result;
    }

    /// <summary>
    /// Validation order is null request, non-positive id, then blank name; each of these returns a
    /// failure before any data access.
    /// </summary>
    public async Task<ResultModel> UpdateProductAsync(ProductEditRequestModel request)
    {
        if (request is null)
            return Fail("Request is null.");

        if (request.Id <= 0)
            return Fail("Invalid product Id.");

        // Null inputs become empty strings before trimming, so the SKU may be cleared to empty
        // while the name must stay non-blank.
        var newName = (request.SKUName ?? string.Empty).Trim();
        var newSku = (request.SKUNumber ?? string.Empty).Trim();

        if (string.IsNullOrWhiteSpace(newName))
            return Fail("SKUName is empty.");

        try
        {
            var lockedIds = await _erpEditability.LoadLockedIdsAsync(
                ProductExtenderTable,
                ProductExtenderProductIdCol,
                ProductExtenderErpIdCol,
                new List<int> { request.Id });

            // The lock is checked before loading, so a locked id reports the lock even if the
            // product is missing or deleted.
            if (lockedIds.Contains(request.Id))
                return Fail("Product is locked by ERP (not editable).");

            var product = await _productService.GetProductByIdAsync(request.Id);

            if (product is null || product.Deleted)
                return Fail("Product not found.");

            var changed = false;

            // Ordinal comparison counts a case-only change, such as "Shoe" to "shoe", as a change;
            // a null stored name compares as empty.
            if (!string.Equals(product.Name ?? string.Empty, newName, StringComparison.Ordinal))
            {
                product.Name = newName;
                changed = true;
            }

            if (!string.Equals(product.Sku ?? string.Empty, newSku, StringComparison.Ordinal))
            {
                product.Sku = newSku;
                changed = true;
            }

            // Unchanged input performs no write but still reports success.
            if (!changed)
                return Ok("No changes.");

            await _productService.UpdateProductAsync(product);
            return Ok("Updated.");
        }
        catch (Exception ex)
        {
            // Logs the exception with the product id and passes its message back to the caller
            // instead of rethrowing.
            await _logger.ErrorAsync(
                $"EshopManager: update produktu selhal (productId={request.Id}).",
                ex);

            return Fail("Update failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds a map from product id to its categories. It reads the link rows, looks up the names
    /// in one query, groups them per product, and sorts each list by name.
    /// </summary>
    private async Task<Dictionary<int, List<ProductCategoryModel>>> LoadCategoriesByProductIdsAsync(List<int> productIds)
    {
        var result = new Dictionary<int, List<ProductCategoryModel>>();

        if (productIds is null || productIds.Count == 0)
            return result;

        try
        {
            // Non-positive ids are dropped; if none remain, no query runs.
            var uniqueProductIds = productIds.Where(id => id > 0).Distinct().ToList();
            if (uniqueProductIds.Count == 0)
                return result;

            var links = await _productCategoryRepository.Table
                .Where(pc => uniqueProductIds.Contains(pc.ProductId))
                .Select(pc => new { pc.ProductId, pc.CategoryId })
                .ToListAsync();

            if (links.Count == 0)
                return result;

            var categoryIds = links.Select(x => x.CategoryId).Distinct().ToList();

            // Deleted categories are left out here, so their links are skipped in the loop below.
            var catNameById = await _categoryRepository.Table
                .Where(c => categoryIds.Contains(c.Id) && !c.Deleted)
                .Select(c => new { c.Id, c.Name })
                .ToDictionaryAsync(x => x.Id, x => x.Name);

            foreach (var link in links)
            {
                if (!catNameById.TryGetValue(link.CategoryId, out var name))
                    continue;

                if (!result.TryGetValue(link.ProductId, out var list))
                {
                    list = new List<ProductCategoryModel>();
                    result[link.ProductId] = list;
                }

                // Duplicate link rows for the same product and category yield a single entry.
                if (!list.Any(x => x.Id == link.CategoryId))
                    list.Add(new ProductCategoryModel { Id = link.CategoryId, Name = name });
            }

            // Names sort case-insensitively, so "apple" and "Apple" rank equal and "banana"
            // follows both.
            foreach (var kv in result)
                kv.Value.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            // The error is logged as a warning and swallowed; the map is returned as it stood when
            // the exception hit.
            await _logger.WarningAsync("EshopManager: nepodařilo se načíst kategorie produktů: " + ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Builds the success and failure ResultModel values used for every outcome of
    /// UpdateProductAsync.
    /// </summary>
    private static ResultModel Ok(string message)
        => new() { IsSuccess = true, Message = message };

    private static ResultModel Fail(string message)
        => new() { IsSuccess = false, Message = message };
}
