/*
 * Grants and revokes customer-role access to products in bulk by writing ACL records with entity
 * name "Product", and keeps each product's SubjectToAcl flag in step with those records. Both
 * operations normalize the requested ids through IdsHelper and report one failure item for each
 * requested product that the repository does not return. They then act only on the products that
 * were found. Adding queues new rows and inserts them in one batch after the loop. Removing
 * deletes the matching rows in one call and then re-checks which products still have any ACL rows.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;
using Fendalia.Plugin.Misc.EshopManager.Services.Helpers;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Security;
using Nop.Data;
using Nop.Services.Customers;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Roles;

public class EshopManagerProductRoleService : IEshopManagerProductRoleService
{
    private readonly ICustomerService _customerService;
    private readonly IRepository<AclRecord> _aclRecordRepository;
    private readonly IRepository<Product> _productRepository;

    public EshopManagerProductRoleService(
        ICustomerService customerService,
        IRepository<AclRecord> aclRecordRepository,
        IRepository<Product> productRepository)
    {
        _customerService = customerService;
        _aclRecordRepository = aclRecordRepository;
        _productRepository = productRepository;
    }

    public async Task<ProductBulkOperationResponseDto> AddRolesToProductsAsync(ProductBulkOperationRequestDto request)
    {
        var response = new ProductBulkOperationResponseDto();

        // A null request or no product ids gives a response with no items at all.
        var productIds = IdsHelper.Normalize(request?.ProductIds);
        if (productIds.Count == 0)
            return response;

        var roleIds = IdsHelper.Normalize(request?.TargetIds);
        if (roleIds.Count == 0)
        {
            // Every requested id gets this failure item, including ids that may not match any
            // product.
            AddResults(response, productIds, false, "RoleIds is empty.");
            return response;
        }

        var existingRoles = await _customerService.GetAllCustomerRolesAsync();
        // Requested role ids that are not existing customer roles are dropped without an item of
        // their own. For example, a request for roles {3, 99} with existing roles {1, 2, 3} gives
        // {3}.
        var validRoleIds = existingRoles
            .Select(r => r.Id)
            .Intersect(roleIds)
            .ToHashSet();

        if (validRoleIds.Count == 0)
        {
            AddResults(response, productIds, false, "No valid roles found for provided RoleIds.");
            return response;
        }

        var products = _productRepository.Table
            .Where(p => productIds.Contains(p.Id))
            .ToList();

        var foundProductIds = products.Select(p => p.Id).ToHashSet();

        IdsHelper.AddMissingIds(productIds, foundProductIds, missingId =>
        {
            response.Items.Add(Build(missingId, false, "Product not found."));
        });

        // When no product was found, the response holds only the not-found items.
        if (products.Count == 0)
            return response;

        // Existing ACLs for those products
        var existingAcl = _aclRecordRepository.Table
            .Where(a => a.EntityName == "Product" && productIds.Contains(a.EntityId))
            .ToList();

        // Maps each product id to the role ids it already has, so pairs already on record are
        // skipped. Products with no ACL rows have no entry, which is why a missing entry falls
        // back to an empty set below.
        var existingMap = existingAcl
            .GroupBy(a => a.EntityId)
            .ToDictionary(g => g.Key, g => g.Select(x => x.CustomerRoleId).ToHashSet());

        var toInsert = new List<AclRecord>();

        foreach (var product in products)
        {
            try
            {
                if (!existingMap.TryGetValue(product.Id, out var existingRoleIds))
                    existingRoleIds = new HashSet<int>();

                var added = 0;
                foreach (var roleId in validRoleIds)
                {
                    if (existingRoleIds.Contains(roleId))
                        continue;

                    toInsert.Add(new AclRecord
                    {
                        EntityId = product.Id,
                        EntityName = "Product",
                        CustomerRoleId = roleId
                    });

                    // local tracking so duplicates in same request do not repeat
                    existingRoleIds.Add(roleId);
                    added++;
                }

                // The host checks a product's ACL rows only when the product is subject to ACL.
                if (!product.SubjectToAcl)
                {
                    // The flag is saved for each product inside the loop, while the ACL rows are
                    // written only after the loop ends.
                    product.SubjectToAcl = true;
                    await _productRepository.UpdateAsync(product);
                }

                // AffectedCount is the number of rows queued for this product. The item still
                // counts as a success when that number is zero.
                response.Items.Add(Build(product.Id, true,
                    added > 0 ? "Roles added." : "No new roles to add (already assigned).",
                    added));
            }
            catch (Exception ex)
            {
                // Only this product is marked failed. Rows already added to toInsert for it stay
                // queued and are inserted after the loop.
                response.Items.Add(Build(product.Id, false, ex.Message));
            }
        }

        // One batched insert covers all products.
        if (toInsert.Count > 0)
            await _aclRecordRepository.InsertAsync(toInsert);

        return response;
    }

    /// <summary>
    /// Role ids are not checked against existing roles here. A row is removed only if both its
    /// product id and its role id were requested.
    /// </summary>
    public async Task<ProductBulkOperationResponseDto> RemoveRolesFromProductsAsync(ProductBulkOperationRequestDto request)
    {
        var response = new ProductBulkOperationResponseDto();

        var productIds = IdsHelper.Normalize(request?.ProductIds);
        if (productIds.Count == 0)
            return response;

        var roleIds = IdsHelper.Normalize(request?.TargetIds);
        if (roleIds.Count == 0)
        {
            AddResults(response, productIds, false, "RoleIds is empty.");
            return response;
        }

        // get products in request that exist
        var products = _productRepository.Table
            .Where(p => productIds.Contains(p.Id))
            .ToList();

        // add not-found items (including nonexistent ids)
        var foundProductIds = products.Select(p => p.Id).ToHashSet();
        IdsHelper.AddMissingIds(productIds, foundProductIds, missingId =>
        {
            response.Items.Add(Build(missingId, false, "Product not found."));
        });

        if (products.Count == 0)
        {
            return response;
        }

        var aclRows = _aclRecordRepository.Table
            .Where(a =>
                a.EntityName == "Product" &&
                productIds.Contains(a.EntityId) &&
                roleIds.Contains(a.CustomerRoleId))
            .ToList();

        // For example, if product 5 has rows for roles 2 and 3 and the request names roles {3, 4},
        // one row matches and product 5 maps to 1.
        var removedCountByProduct = aclRows
            .GroupBy(a => a.EntityId)
            .ToDictionary(g => g.Key, g => g.Count());

        if (aclRows.Count > 0)
        {
            await _aclRecordRepository.DeleteAsync(aclRows);
        }

        // reconciliation: only those products that had roles removed
        var affectedProductIds = removedCountByProduct.Keys.ToList();

        if (affectedProductIds.Count > 0)
        {
            // This query must run after the delete. A product keeps SubjectToAcl only if any
            // Product ACL row for it remains, whatever its role.
            var stillAclProductIds = _aclRecordRepository.Table
                .Where(a => a.EntityName == "Product" && affectedProductIds.Contains(a.EntityId))
                .Select(a => a.EntityId)
                .ToList()
                .ToHashSet();

            // Only products that lost a row are reconsidered. A product that was flagged with no
            // rows before the request keeps its flag.
            foreach (var product in products.Where(p => affectedProductIds.Contains(p.Id)))
            {
                if (!stillAclProductIds.Contains(product.Id) && product.SubjectToAcl)
                {
                    product.SubjectToAcl = false;
                    await _productRepository.UpdateAsync(product);
                }
            }
        }

        foreach (var product in products)
        {
            // Found products with no matching rows are still reported as successes, with a count
            // of 0.
            var removed = removedCountByProduct.TryGetValue(product.Id, out var count) ? count : 0;
            response.Items.Add(Build(product.Id, true,
                removed > 0 ? "Roles removed." : "No matching roles found to remove.",
                removed));
        }

        return response;
    }

    #region Helpers

    /// <summary>
    /// Gives every listed id the same outcome, used for request-wide failures.
    /// </summary>
    private static void AddResults(
        ProductBulkOperationResponseDto response,
        IEnumerable<int> productIds,
        bool isSuccess,
        string? message,
        int affectedCount = 0)
    {
        foreach (var id in productIds)
        {
            response.Items.Add(Build(id, isSuccess, message, affectedCount));
        }
    }

    /// <summary>
    /// Maps one outcome to a result item. AffectedCount defaults to 0 for failures.
    /// </summary>
    private static ProductBulkOperationItemResultDto Build(
        int productId,
        bool isSuccess,
        string? message,
        int affectedCount = 0) =>
        new ProductBulkOperationItemResultDto
        {
            ProductId = productId,
            IsSuccess = isSuccess,
            Message = message,
            AffectedCount = affectedCount
        };

    #endregion
}
