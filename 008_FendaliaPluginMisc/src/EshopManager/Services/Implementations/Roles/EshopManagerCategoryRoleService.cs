/*
 * Adds or removes customer-role ACL records on catalog categories in bulk and returns one result
 * item per category. Both operations normalize the requested category and role ids, report each
 * category id that isn't in the database as "Category not found.", and then batch their ACL
 * changes against the loaded categories. Adding turns on a category's SubjectToAcl flag. Removing
 * turns it off once no ACL rows remain for the category. Missing-category items are added before
 * the items for existing categories, so the response order can differ from the request order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using global::Nop.Core.Domain.Security;
using Nop.Data;
using Nop.Services.Customers;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;
using Fendalia.Plugin.Misc.EshopManager.Services.Helpers;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Roles;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Roles;

public class EshopManagerCategoryRoleService : IEshopManagerCategoryRoleService
{
    private readonly ICustomerService _customerService;
    private readonly IRepository<AclRecord> _aclRecordRepository;
    private readonly IRepository<global::Nop.Core.Domain.Catalog.Category> _categoryRepository;

    /// <summary>
    /// Takes the host's customer service for role lookup, plus repositories for ACL records and
    /// categories.
    /// </summary>
    public EshopManagerCategoryRoleService(ICustomerService customerService,
        IRepository<AclRecord> aclRecordRepository,
        IRepository<global::Nop.Core.Domain.Catalog.Category> categoryRepository)
    {
        _customerService = customerService;
        _aclRecordRepository = aclRecordRepository;
        _categoryRepository = categoryRepository;
    }

    /// <summary>
    /// Adds every valid role to every existing category and reports one result per requested
    /// category id. Unknown role ids are silently dropped, and each category that gets a role is
    /// made subject to ACL.
    /// </summary>
    public async Task<CategoryBulkOperationResponseDto> AddRolesToCategoriesAsync(CategoryBulkOperationRequestDto request)
    {
        var response = new CategoryBulkOperationResponseDto();

        // A null request gives empty id lists here, so the method returns an empty response rather
        // than throwing.
        var categoryIds = IdsHelper.Normalize(request?.CategoryIds);
        if (!categoryIds.Any())
            return response;

        var roleIds = IdsHelper.Normalize(request?.TargetIds);
        if (!roleIds.Any())
        {
            // With categories but no roles, every requested category gets the same failure item,
            // and nothing is read from the database.
            AddResults(response, categoryIds, false, "RoleIds is empty.");
            return response;
        }

        var existingRoles = await _customerService.GetAllCustomerRolesAsync(false);
        var existingRoleIds = existingRoles.Select(r => r.Id).ToHashSet();

        // Role ids that don't match an existing role are dropped without a per-id message. For
        // example, requested roles {3, 7, 9} with existing roles {3, 7} leave {3, 7}.
        var validRoleIds = existingRoleIds
            .Intersect(roleIds)
            .ToHashSet();

        if (!validRoleIds.Any())
        {
            AddResults(response, categoryIds, false, "No valid roles found for provided RoleIds.");
            return response;
        }

        // Only categories that actually exist receive ACL rows or flag changes. The rest were
        // already reported by the missing-id callback.
        var existingCategories = _categoryRepository.Table
            .Where(c => categoryIds.Contains(c.Id))
            .ToList();

        var existingCategoryIds = existingCategories.Select(c => c.Id).ToHashSet();

        IdsHelper.AddMissingIds(categoryIds, existingCategoryIds, missingId =>
        {
            response.Items.Add(Build(missingId, false, "Category not found."));
        });

        if (!existingCategories.Any())
            return response;

        // Loads every existing Category ACL row for the requested ids in one query, so the loop
        // below can skip roles that are already assigned without going back to the database.
        var allExistingAcls = _aclRecordRepository.Table
            .Where(a =>
                a.EntityName == "Category" &&
                categoryIds.Contains(a.EntityId))
            .ToList();

        var aclByCategory = allExistingAcls
            .GroupBy(a => a.EntityId)
            .ToDictionary(g => g.Key, g => g.Select(x => x.CustomerRoleId).ToHashSet());

        var recordsToInsert = new List<AclRecord>();

        foreach (var category in existingCategories)
        {
            try
            {
                // A category with no ACL rows starts from an empty set. Adding each new role to
                // the set keeps duplicate inserts out of the batch.
                if (!aclByCategory.TryGetValue(category.Id, out var currentRoleIds))
                    currentRoleIds = new HashSet<int>();

                var affectedCount = 0;

                foreach (var roleId in validRoleIds)
                {
                    if (currentRoleIds.Contains(roleId))
                        continue;

                    // Rows are only queued here and are inserted together after the loop. For
                    // example, if category 5 already has role 3 and roles {3, 7} are valid, only
                    // role 7 is queued and affectedCount is 1.
                    recordsToInsert.Add(new AclRecord
                    {
                        EntityId = category.Id,
                        EntityName = "Category",
                        CustomerRoleId = roleId
                    });

                    currentRoleIds.Add(roleId);
                    affectedCount++;
                }

                // The host checks a category's ACL rows only when the category is subject to ACL.
                if (!category.SubjectToAcl)
                {
                    category.SubjectToAcl = true;
                    await _categoryRepository.UpdateAsync(category);
                }

                response.Items.Add(Build(
                    category.Id,
                    true,
                    affectedCount > 0 ? "Roles added." : "No new roles to add (already assigned).",
                    affectedCount));
            }
            catch (Exception ex)
            {
                // An exception affects only this category's item, and the loop goes on with the
                // next one. Rows already queued for this category stay in the batch.
                response.Items.Add(Build(category.Id, false, ex.Message));
            }
        }

        if (recordsToInsert.Any())
            await _aclRecordRepository.InsertAsync(recordsToInsert);

        return response;
    }

    public async Task<CategoryBulkOperationResponseDto> RemoveRolesFromCategoriesAsync(CategoryBulkOperationRequestDto request)
    {
        var response = new CategoryBulkOperationResponseDto();

        // Unlike adding, removal doesn't check role ids against existing roles. An unknown id just
        // matches no ACL rows.
        var categoryIds = IdsHelper.Normalize(request?.CategoryIds);
        if (!categoryIds.Any())
            return response;

        var roleIds = IdsHelper.Normalize(request?.TargetIds);
        if (!roleIds.Any())
        {
            AddResults(response, categoryIds, false, "RoleIds is empty.");
            return response;
        }

        var existingCategories = _categoryRepository.Table
            .Where(c => categoryIds.Contains(c.Id))
            .ToList();

        var existingCategoryIds = existingCategories.Select(c => c.Id).ToHashSet();

        IdsHelper.AddMissingIds(categoryIds, existingCategoryIds, missingId =>
        {
            response.Items.Add(Build(missingId, false, "Category not found."));
        });

        if (!existingCategories.Any())
            return response;

        // Selects only rows that pair a requested category with a requested role, so other roles
        // on the same category are left in place.
        var recordsToDelete = _aclRecordRepository.Table
            .Where(a =>
                a.EntityName == "Category" &&
                categoryIds.Contains(a.EntityId) &&
                roleIds.Contains(a.CustomerRoleId))
            .ToList();

        // The per-category delete counts are taken before the delete runs and later become each
        // item's AffectedCount.
        var removedCountByCategory = recordsToDelete
            .GroupBy(a => a.EntityId)
            .ToDictionary(g => g.Key, g => g.Count());

        if (recordsToDelete.Any())
            await _aclRecordRepository.DeleteAsync(recordsToDelete);

        var affectedCategoryIds = removedCountByCategory.Keys.ToList();

        if (affectedCategoryIds.Any())
        {
            // This runs after the delete, so it sees what is left. For example, if category 5 had
            // roles 3 and 7 and only 3 was removed, row 7 remains and the category stays subject
            // to ACL. If both were removed, the flag is cleared.
            var stillAclCategoryIds = _aclRecordRepository.Table
                .Where(a =>
                    a.EntityName == "Category" &&
                    affectedCategoryIds.Contains(a.EntityId))
                .Select(a => a.EntityId)
                .ToList()
                .ToHashSet();

            foreach (var category in existingCategories.Where(c => affectedCategoryIds.Contains(c.Id)))
            {
                if (!stillAclCategoryIds.Contains(category.Id) && category.SubjectToAcl)
                {
                    category.SubjectToAcl = false;
                    await _categoryRepository.UpdateAsync(category);
                }
            }
        }

        // Every existing category reports success, including those where nothing matched, which
        // get AffectedCount 0.
        foreach (var category in existingCategories)
        {
            var affectedCount = removedCountByCategory.TryGetValue(category.Id, out var count)
                ? count
                : 0;

            response.Items.Add(Build(
                category.Id,
                true,
                affectedCount > 0 ? "Roles removed." : "No matching roles found to remove.",
                affectedCount));
        }

        return response;
    }

    /// <summary>
    /// Gives every id the same outcome. Used for request-level failures, where AffectedCount stays
    /// at its default of 0.
    /// </summary>
    private static void AddResults(CategoryBulkOperationResponseDto response, IEnumerable<int> categoryIds, bool isSuccess, string message, int affectedCount = 0)
    {
        foreach (var categoryId in categoryIds)
            response.Items.Add(Build(categoryId, isSuccess, message, affectedCount));
    }

    private static CategoryBulkOperationItemResultDto Build(int categoryId, bool isSuccess, string message, int affectedCount = 0)
    {
        return new CategoryBulkOperationItemResultDto
        {
            CategoryId = categoryId,
            IsSuccess = isSuccess,
            Message = message,
            AffectedCount = affectedCount
        };
    }
}
