/*
 * Lists, creates, renames and bulk-deletes catalog categories, and adds or removes category
 * assignments for batches of products. GetCategoriesAsync and UpdateCategoryAsync ask the ERP
 * editability service which category ids are locked. They pass it the extender table and column
 * constants. Create, bulk delete and the product-mapping methods do not ask. Single categories are
 * read and written through the nopCommerce category service, while set-based checks and
 * product-category mapping rows go through the repositories. Bulk methods report one result item
 * per id instead of failing as a whole, and most validation failures come back as result models
 * rather than exceptions.
 */
using System.Linq.Expressions;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Categories;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Shared;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Logging;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Categories
{
    /// <summary>
    /// Category services
    /// </summary>
    public class EshopManagerCategoryService(
        ICategoryService categoryService,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<Category> categoryRepository,
        IRepository<Product> productRepository,
        IEshopManagerExternalErpEditabilityService erpEditability,
        ILogger logger,
        IEshopManagerRoleService roleService) : IEshopManagerCategoryService
    {
        #region Fields

        private readonly ICategoryService _categoryService = categoryService;
        private readonly IRepository<ProductCategory> _productCategoryRepository = productCategoryRepository;
        private readonly IRepository<Category> _categoryRepository = categoryRepository;
        private readonly IRepository<Product> _productRepository = productRepository;
        private readonly IEshopManagerExternalErpEditabilityService _erpEditability = erpEditability;
        private readonly ILogger _logger = logger;
        private readonly IEshopManagerRoleService _roleService = roleService;

        /// <summary>
        /// Table and column names handed to LoadLockedIdsAsync by both GetCategoriesAsync and
        /// UpdateCategoryAsync, so the two agree on which category ids are locked.
        /// </summary>
        public const string CategoryExtenderTable = "FENDALIA_CategoryExtender";
        public const string CategoryExtenderCategoryIdCol = "NOPCCategoryID";
        public const string CategoryExtenderErpIdCol = "ExternalERPID";

        #endregion

        /// <summary>
        /// Returns every non-deleted, named category, hidden ones included, with its parent name,
        /// edit and delete flags and roles. The list is empty when none qualify.
        /// </summary>
        public async Task<List<CategoryResponseModel>> GetCategoriesAsync()
        {
            var nopCategories = await _categoryService.GetAllCategoriesAsync(showHidden: true);

            // Null, deleted or blank-named categories are dropped here, so they also cannot supply
            // a parent name further down.
            var categories = nopCategories
                .Where(c => c != null
                            && !c.Deleted
                            && !string.IsNullOrWhiteSpace(c.Name))
                .ToList();

            if (categories.Count == 0)
                return new List<CategoryResponseModel>();

            // One batched lock lookup and one batched role lookup use these ids, instead of a call
            // per category.
            var categoryIds = categories.Select(c => c.Id).Distinct().ToList();

            var lockedCategoryIds = await _erpEditability.LoadLockedIdsAsync(
                CategoryExtenderTable,
                CategoryExtenderCategoryIdCol,
                CategoryExtenderErpIdCol,
                categoryIds);

            // Grouping before ToDictionary keeps the first name if an id appears twice, where a
            // plain ToDictionary would throw on the duplicate key.
            var categoryNameById = categories
                .GroupBy(c => c.Id)
                .ToDictionary(g => g.Key, g => g.First().Name);

            var result = new List<CategoryResponseModel>(categories.Count);

            foreach (var category in categories)
            {
                // The parent name comes only from categories loaded here, so a parent that is
                // deleted or unnamed leaves ParentCategoryName null even when ParentCategoryId is
                // above zero.
                var parentName = (category.ParentCategoryId > 0 && categoryNameById.TryGetValue(category.ParentCategoryId, out var name))
                    ? name
                    : null;

                // A category is editable unless its id is in the locked set. The Count test only
                // short-circuits the empty case. The same flag is copied to IsDeletable.
                var editable = lockedCategoryIds.Count == 0 || !lockedCategoryIds.Contains(category.Id);

                result.Add(new CategoryResponseModel
                {
                    Id = category.Id,
                    Name = category.Name,
                    ParentCategoryId = category.ParentCategoryId,
                    ParentCategoryName = parentName,
                    IsEditable = editable,
                    IsDeletable = editable,
                    IsSuccess = true
                });
            }

            // Load roles
            var rolesByEntityId = await _roleService.LoadRolesByEntityIdsAsync("Category", categoryIds);
            // The entity type string "Category" selects which role mappings are loaded. Categories
            // with no entry in the returned map keep Roles unset.
            if (rolesByEntityId.Count > 0)
                foreach (var category in result)
                    if (rolesByEntityId.TryGetValue(category.Id, out var roles))
                        category.Roles = roles;

            return result;
        }

        /// <summary>
        /// Validates the name and optional parent, then rejects a name already used by a
        /// non-deleted sibling. If both pass, it inserts a published category with fixed defaults.
        /// </summary>
        public async Task<ResultModel> CreateCategoryAsync(CreateCategoryRequestModel? model)
        {
            if (model == null)
                return new ResultModel { IsSuccess = false, Message = "Request is null." };

            // The name is trimmed before both the duplicate check and storage, so "  Shoes " is
            // saved as "Shoes".
            var name = model.Name?.Trim();
            if (string.IsNullOrWhiteSpace(name))
                return new ResultModel { IsSuccess = false, Message = "Name is empty." };

            // A null, zero or negative ParentCategoryId all mean a root category with parent id 0.
            // For example, -3 creates a root category rather than failing.
            var isSubcategory = model.ParentCategoryId.HasValue && model.ParentCategoryId.Value > 0;
            var parentCategoryId = isSubcategory ? model.ParentCategoryId!.Value : 0;

            Category? parent = null;
            if (isSubcategory)
            {
                // A parent that exists but is flagged deleted is reported the same as a missing
                // one.
                parent = await _categoryService.GetCategoryByIdAsync(parentCategoryId);
                if (parent == null || parent.Deleted)
                    return new ResultModel { IsSuccess = false, Message = "Parent category not found." };
            }

            // Names are compared case-insensitively and only among siblings under the same parent.
            // So "Shoes" may exist both at root and under another category, but "shoes" cannot be
            // added next to "Shoes".
            var exists = _categoryRepository.Table.Any(c =>
                !c.Deleted &&
                c.ParentCategoryId == parentCategoryId &&
                c.Name != null &&
                c.Name.ToLower() == name.ToLower());

            if (exists)
            {
                // parent is non-null here because isSubcategory means it was loaded and checked
                // above.
                var where = isSubcategory ? $"under parent '{parent!.Name}'" : "as a root category";
                return new ResultModel { IsSuccess = false, Message = $"Category with that name already exists {where}." };
            }

            try
            {
                // Every new category gets the same display order (5), page size (6) with options
                // "6, 3, 9", template id 1 and top-menu inclusion. Callers cannot set these.
                var category = new Category
                {
                    Name = name,
                    ParentCategoryId = parentCategoryId,
                    Published = true,
                    Deleted = false,
                    DisplayOrder = 5,
                    PageSizeOptions = "6, 3, 9",
                    PageSize = 6,
                    CategoryTemplateId = 1,
                    AllowCustomersToSelectPageSize = true,
                    IncludeInTopMenu = true,
                    CreatedOnUtc = DateTime.UtcNow,
                    UpdatedOnUtc = DateTime.UtcNow
                };

                // Only the insert sits inside the try. An exception from the parent lookup or the
                // duplicate query reaches the caller unhandled.
                await _categoryService.InsertCategoryAsync(category);

                return new ResultModel
                {
                    IsSuccess = true,
                    Message = isSubcategory
                        ? $"Category created under '{parent!.Name}'."
                        : "Root category created."
                };
            }
            catch (Exception ex)
            {
                // The exception object is logged, and its message is also returned to the caller
                // in the result.
                await _logger.ErrorAsync($"EshopManager: Error creating category.", ex);
                return new ResultModel { IsSuccess = false, Message = $"Error creating category: {ex.Message}" };
            }
        }

        /// <summary>
        /// Renames a category and touches nothing else: the parent and other fields stay as stored.
        /// The request's Name is trimmed in place, so the caller's object is changed.
        /// </summary>
        public async Task<ResultModel> UpdateCategoryAsync(CategoryEditRequestModel request)
        {
            if (request == null)
                return new ResultModel { IsSuccess = false, Message = "Request is null." };

            // Ids of zero or below are rejected before any database lookup.
            if (request.Id <= 0)
                return new ResultModel { IsSuccess = false, Message = "Invalid category Id." };

            request.Name = request.Name?.Trim();
            if (string.IsNullOrWhiteSpace(request.Name))
                return new ResultModel { IsSuccess = false, Message = "Name is empty." };

            var category = await _categoryService.GetCategoryByIdAsync(request.Id);
            if (category == null || category.Deleted)
                return new ResultModel { IsSuccess = false, Message = "Category not found." };

            // Locked categories cannot be renamed, which matches the IsEditable flag
            // GetCategoriesAsync reports for them.
            var lockedIds = await _erpEditability.LoadLockedIdsAsync(
                CategoryExtenderTable,
                CategoryExtenderCategoryIdCol,
                CategoryExtenderErpIdCol,
                new List<int> { request.Id });

            if (lockedIds.Contains(request.Id))
                return new ResultModel { IsSuccess = false, Message = "Category is locked by ERP (not editable)." };

            // The comparison is ordinal, so a case-only change such as "shoes" to "Shoes" is not
            // "No changes". It goes on to the sibling check, which excludes the category itself,
            // and is saved.
            if (string.Equals(category.Name ?? string.Empty, request.Name, StringComparison.Ordinal))
                return new ResultModel { IsSuccess = true, Message = "No changes." };

            var nameLower = request.Name.ToLowerInvariant();
            // Uniqueness is checked among non-deleted siblings under the category's current
            // parent, leaving out the category itself.
            var nameExists = _categoryRepository.Table.Any(c =>
                !c.Deleted &&
                c.Id != category.Id &&
                c.ParentCategoryId == category.ParentCategoryId &&
                c.Name != null &&
                c.Name.ToLower() == nameLower);

            if (nameExists)
                return new ResultModel { IsSuccess = false, Message = "Category with that name already exists under the same parent." };

            try
            {
                category.Name = request.Name;
                category.UpdatedOnUtc = DateTime.UtcNow;

                await _categoryService.UpdateCategoryAsync(category);

                return new ResultModel { IsSuccess = true, Message = "Category updated." };
            }
            catch (Exception ex)
            {
                // This synchronous log call records only the message text, not the exception
                // object as CreateCategoryAsync does.
                _logger.Error($"EshopManager: Error updating category with ID: {request.Id}. Error: {ex.Message}");
                return new ResultModel { IsSuccess = false, Message = $"Error updating category: {ex.Message}" };
            }
        }

        /// <summary>
        /// Deletes each requested category on its own. A null or empty request returns no items.
        /// Ids of zero or below are dropped without an item, and duplicates collapse to a single
        /// item.
        /// </summary>
        public async Task<BulkDeleteCategoriesResponseModel> BulkDeleteCategoriesAsync(BulkDeleteCategoriesRequestModel request)
        {
            var response = new BulkDeleteCategoriesResponseModel();

            if (request?.CategoryIds == null || request.CategoryIds.Count == 0)
                return response;

            var ids = request.CategoryIds.Where(id => id > 0).Distinct().ToList();

            foreach (var categoryId in ids)
            {
                var item = new BulkDeleteCategoryItemResult { CategoryId = categoryId };

                try
                {
                    // Each id is loaded and checked separately, so one failing id does not stop
                    // the rest of the batch.
                    var category = await _categoryService.GetCategoryByIdAsync(categoryId);
                    if (category == null || category.Deleted)
                    {
                        item.IsSuccess = false;
                        item.Message = "Category not found.";
                        response.Items.Add(item);
                        continue;
                    }

                    // Any non-deleted child blocks the delete. Nothing is cascaded, so children
                    // must be removed first.
                    var hasChildren = _categoryRepository.Table.Any(c => !c.Deleted && c.ParentCategoryId == categoryId);
                    if (hasChildren)
                    {
                        item.IsSuccess = false;
                        item.Message = "Category has child categories and cannot be deleted (non-cascade).";
                        response.Items.Add(item);
                        continue;
                    }

                    // Product mappings are removed before the category itself. If
                    // DeleteCategoryAsync then throws, the mappings stay removed and the item
                    // carries the exception message.
                    var removedMappings = await RemoveProductCategoryMappingsAsync(categoryId);

                    await _categoryService.DeleteCategoryAsync(category);

                    item.IsSuccess = true;
                    item.Message = $"Deleted. Removed product-category mappings: {removedMappings}.";
                }
                catch (Exception ex)
                {
                    item.IsSuccess = false;
                    item.Message = ex.Message;
                }

                // The not-found and has-children paths add their own item and continue. Only the
                // success and exception paths reach this line, so each id gets exactly one item.
                response.Items.Add(item);
            }

            return response;
        }

        /// <summary>
        /// Loads every mapping row for the category into memory and deletes them in one repository
        /// call. Returns the number removed, or 0 without calling DeleteAsync.
        /// </summary>
        private async Task<int> RemoveProductCategoryMappingsAsync(int categoryId)
        {
            var mappings = _productCategoryRepository.Table
                .Where(x => x.CategoryId == categoryId)
                .ToList();

            if (mappings.Count == 0)
                return 0;

            await _productCategoryRepository.DeleteAsync(mappings);
            return mappings.Count;
        }

        /// <summary>
        /// Treats TargetIds as category ids and assigns each valid category to each found product,
        /// skipping pairs that already exist. All new rows are inserted in one call after the loop.
        /// </summary>
        public async Task<ProductBulkOperationResponseDto> AddCategoriesToProductsAsync(ProductBulkOperationRequestDto request)
        {
            var response = new ProductBulkOperationResponseDto();

            if (request?.ProductIds == null || request.ProductIds.Count == 0)
                return response;

            // Product ids of zero or below are filtered out here, so they get no result item at
            // all.
            var productIds = request.ProductIds.Where(x => x > 0).Distinct().ToList();
            var categoryIds = request.TargetIds?.Where(x => x > 0).Distinct().ToList() ?? [];
            // With no positive category id, every remaining product id gets a failure item,
            // including ids of products that do not exist.
            if (categoryIds.Count == 0)
            {
                foreach (var productId in productIds)
                    response.Items.Add(new ProductBulkOperationItemResultDto
                    {
                        ProductId = productId,
                        IsSuccess = false,
                        Message = "CategoryIds is empty.",
                        AffectedCount = 0
                    });

                return response;
            }

            // Unknown or deleted category ids are dropped silently. For example, TargetIds [4, 9]
            // with 9 deleted adds only 4, and nothing reports 9.
            var validCategoryIds = _categoryRepository.Table
                .Where(c => categoryIds.Contains(c.Id) && !c.Deleted)
                .Select(c => c.Id)
                .ToHashSet();

            if (validCategoryIds.Count == 0)
            {
                foreach (var productId in productIds)
                    response.Items.Add(new ProductBulkOperationItemResultDto
                    {
                        ProductId = productId,
                        IsSuccess = false,
                        Message = "No valid categories found.",
                        AffectedCount = 0
                    });

                return response;
            }

            // Missing or deleted products are reported first, so their items come before those of
            // found products.
            var products = _productRepository.Table
                .Where(p => productIds.Contains(p.Id) && !p.Deleted)
                .ToList();

            var foundIds = products.Select(p => p.Id).ToHashSet();
            foreach (var notFoundId in productIds.Where(id => !foundIds.Contains(id)))
            {
                response.Items.Add(new ProductBulkOperationItemResultDto
                {
                    ProductId = notFoundId,
                    IsSuccess = false,
                    Message = "Product not found.",
                    AffectedCount = 0
                });
            }

            if (products.Count == 0)
                return response;

            // Existing mappings for all requested products and valid categories come from one
            // query, grouped into a set of category ids per product.
            var existingByProduct = _productCategoryRepository.Table
                .Where(pc => productIds.Contains(pc.ProductId) && validCategoryIds.Contains(pc.CategoryId))
                .ToList()
                .GroupBy(x => x.ProductId)
                .ToDictionary(g => g.Key, g => g.Select(x => x.CategoryId).ToHashSet());

            var toInsert = new List<ProductCategory>();

            foreach (var product in products)
            {
                try
                {
                    // A product with no existing mapping starts from an empty set, so every valid
                    // category is new to it.
                    if (!existingByProduct.TryGetValue(product.Id, out var existingSet))
                        existingSet = new HashSet<int>();

                    var added = 0;

                    foreach (var categoryId in validCategoryIds)
                    {
                        if (existingSet.Contains(categoryId))
                            continue;

                        toInsert.Add(new ProductCategory
                        {
                            ProductId = product.Id,
                            CategoryId = categoryId,
                            DisplayOrder = 0,
                            IsFeaturedProduct = false
                        });

                        existingSet.Add(categoryId);
                        added++;
                    }

                    // The item counts rows queued for insert. For example, a product already in
                    // {4} with targets {4, 7} gets AffectedCount 1. The success items are recorded
                    // before InsertAsync runs, so if the insert throws, the exception leaves the
                    // method and no response is returned.
                    response.Items.Add(new ProductBulkOperationItemResultDto
                    {
                        ProductId = product.Id,
                        IsSuccess = true,
                        Message = added > 0 ? "Categories added." : "No new categories to add (already assigned).",
                        AffectedCount = added
                    });
                }
                catch (Exception ex)
                {
                    response.Items.Add(new ProductBulkOperationItemResultDto
                    {
                        ProductId = product.Id,
                        IsSuccess = false,
                        Message = ex.Message,
                        AffectedCount = 0
                    });
                }
            }

            // The batch insert is skipped when every pair already existed.
            if (toInsert.Count > 0)
                await _productCategoryRepository.InsertAsync(toInsert);

            return response;
        }

        /// <summary>
        /// Removes the given categories from the given products in one delete call. Products are
        /// validated before categories here, the reverse of AddCategoriesToProductsAsync.
        /// </summary>
        public async Task<ProductBulkOperationResponseDto> RemoveCategoriesFromProductsAsync(ProductBulkOperationRequestDto request)
        {
            var response = new ProductBulkOperationResponseDto();

            if (request?.ProductIds == null || request.ProductIds.Count == 0)
                return response;

            // As in the add path, product ids of zero or below vanish without an item and
            // duplicates collapse.
            var productIds = request.ProductIds.Where(x => x > 0).Distinct().ToList();
            var categoryIds = request.TargetIds?.Where(x => x > 0).Distinct().ToList() ?? [];
            if (categoryIds.Count == 0)
            {
                foreach (var productId in productIds)
                    response.Items.Add(new ProductBulkOperationItemResultDto
                    {
                        ProductId = productId,
                        IsSuccess = false,
                        Message = "CategoryIds is empty.",
                        AffectedCount = 0
                    });

                return response;
            }

            var products = _productRepository.Table
                .Where(p => productIds.Contains(p.Id) && !p.Deleted)
                .ToList();

            var foundIds = products.Select(p => p.Id).ToHashSet();
            foreach (var notFoundId in productIds.Where(id => !foundIds.Contains(id)))
            {
                response.Items.Add(new ProductBulkOperationItemResultDto
                {
                    ProductId = notFoundId,
                    IsSuccess = false,
                    Message = "Product not found.",
                    AffectedCount = 0
                });
            }

            if (products.Count == 0)
                return response;

            var validCategoryIds = _categoryRepository.Table
                .Where(c => categoryIds.Contains(c.Id) && !c.Deleted)
                .Select(c => c.Id)
                .ToHashSet();

            // When none of the categories are valid, each found product gets a success item with
            // zero affected. The add path reports this case as a failure instead.
            if (validCategoryIds.Count == 0)
            {
                foreach (var product in products)
                {
                    response.Items.Add(new ProductBulkOperationItemResultDto
                    {
                        ProductId = product.Id,
                        IsSuccess = true,
                        Message = "No valid categories found to remove.",
                        AffectedCount = 0
                    });
                }

                return response;
            }

            // Matching mapping rows are loaded first so that per-product counts can be taken from
            // them before they are deleted.
            var toRemove = _productCategoryRepository.Table
                .Where(pc => productIds.Contains(pc.ProductId) && validCategoryIds.Contains(pc.CategoryId))
                .ToList();

            var removedCountByProduct = toRemove
                .GroupBy(x => x.ProductId)
                .ToDictionary(g => g.Key, g => g.Count());

            // DeleteAsync runs only when at least one matching row was found.
            if (toRemove.Count > 0)
            {
                await _productCategoryRepository.DeleteAsync(toRemove);
            }

            // Items for found products are added after the delete. A product with no matching rows
            // still succeeds, with AffectedCount 0.
            foreach (var product in products)
            {
                var count = removedCountByProduct.TryGetValue(product.Id, out var c) ? c : 0;

                response.Items.Add(new ProductBulkOperationItemResultDto
                {
                    ProductId = product.Id,
                    IsSuccess = true,
                    Message = count > 0 ? "Categories removed." : "No matching categories found to remove.",
                    AffectedCount = count
                });
            }

            return response;
        }
    }
}
