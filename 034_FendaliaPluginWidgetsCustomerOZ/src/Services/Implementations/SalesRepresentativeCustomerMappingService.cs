using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Fendalia.Plugin.Widgets.CustomerOZ.Services.Interfaces;
using Nop.Data;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Services.Implementations;

/// <summary>
/// Service implementation for managing sales representative customer mappings.
/// </summary>
public class SalesRepresentativeCustomerMappingService : ISalesRepresentativeCustomerMappingService
{
    private readonly IRepository<SalesRepresentativeCustomerMapping> _mappingRepository;

    public SalesRepresentativeCustomerMappingService(
        IRepository<SalesRepresentativeCustomerMapping> mappingRepository)
    {
        _mappingRepository = mappingRepository;
    }

    /// <summary>
    /// Gets a mapping by its id.
    /// </summary>
    /// <param name="id">Mapping id.</param>
    /// <returns>The mapping or null if not found.</returns>
    public async Task<SalesRepresentativeCustomerMapping?> GetByIdAsync(int id)
    {
        if (id <= 0)
            return null;

        return await _mappingRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Gets all mappings.
    /// </summary>
    /// <returns>List of all mappings.</returns>
    public async Task<IList<SalesRepresentativeCustomerMapping>> GetAllAsync()
    {
        // Ordered by representative and then by target, so output is stable across calls.
        return await _mappingRepository.Table
            .OrderBy(x => x.CustomerId)
            .ThenBy(x => x.TargetCustomerId)
            .ToListAsync();
    }

    /// <summary>
    /// Gets mappings by sales representative customer id.
    /// </summary>
    /// <param name="salesRepresentativeCustomerId">Sales representative customer id.</param>
    /// <returns>Matching mappings.</returns>
    public async Task<IList<SalesRepresentativeCustomerMapping>> GetBySalesRepresentativeCustomerIdAsync(int salesRepresentativeCustomerId)
    {
        // Non-positive ids return an empty list without a query. The same rule applies to the
        // target lookup, the existence check and the delete by representative.
        if (salesRepresentativeCustomerId <= 0)
            return new List<SalesRepresentativeCustomerMapping>();

        return await _mappingRepository.Table
            .Where(x => x.CustomerId == salesRepresentativeCustomerId)
            .OrderBy(x => x.TargetCustomerId)
            .ToListAsync();
    }

    /// <summary>
    /// Gets mappings by target customer id.
    /// </summary>
    /// <param name="targetCustomerId">Target customer id.</param>
    /// <returns>Matching mappings.</returns>
    public async Task<IList<SalesRepresentativeCustomerMapping>> GetByTargetCustomerIdAsync(int targetCustomerId)
    {
        if (targetCustomerId <= 0)
            return new List<SalesRepresentativeCustomerMapping>();

        return await _mappingRepository.Table
            .Where(x => x.TargetCustomerId == targetCustomerId)
            .OrderBy(x => x.CustomerId)
            .ToListAsync();
    }

    /// <summary>
    /// Inserts a new mapping.
    /// </summary>
    /// <param name="entity">Mapping to insert.</param>
    /// <returns>The inserted mapping.</returns>
    public async Task<SalesRepresentativeCustomerMapping> InsertAsync(SalesRepresentativeCustomerMapping entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await _mappingRepository.InsertAsync(entity);
        return entity;
    }

    /// <summary>
    /// Inserts multiple mappings.
    /// </summary>
    /// <param name="entities">Mappings to insert.</param>
    public async Task InsertAsync(IList<SalesRepresentativeCustomerMapping> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);

        // An empty list returns before the repository is called, while a null list throws.
        if (!entities.Any())
            return;

        await _mappingRepository.InsertAsync(entities);
    }

    /// <summary>
    /// Updates an existing mapping.
    /// </summary>
    /// <param name="entity">Mapping to update.</param>
    /// <returns>The updated mapping.</returns>
    public async Task<SalesRepresentativeCustomerMapping> UpdateAsync(SalesRepresentativeCustomerMapping entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await _mappingRepository.UpdateAsync(entity);
        return entity;
    }

    /// <summary>
    /// Deletes an existing mapping.
    /// </summary>
    /// <param name="entity">Mapping to delete.</param>
    public async Task DeleteAsync(SalesRepresentativeCustomerMapping entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await _mappingRepository.DeleteAsync(entity);
    }

    /// <summary>
    /// Deletes a mapping by id.
    /// </summary>
    /// <param name="id">Mapping id.</param>
    public async Task DeleteByIdAsync(int id)
    {
        // Ids that are zero, negative or not found are ignored without an error, because
        // GetByIdAsync returns null for them.
        var entity = await GetByIdAsync(id);
        if (entity != null)
            await _mappingRepository.DeleteAsync(entity);
    }

    /// <summary>
    /// Deletes all mappings by sales representative customer id.
    /// </summary>
    /// <param name="salesRepresentativeCustomerId">Sales representative customer id.</param>
    public async Task DeleteBySalesRepresentativeCustomerIdAsync(int salesRepresentativeCustomerId)
    {
        if (salesRepresentativeCustomerId <= 0)
            return;

        var entities = await _mappingRepository.Table
            .Where(x => x.CustomerId == salesRepresentativeCustomerId)
            .ToListAsync();

        // Only calls the repository when rows matched, so a representative with no mappings costs
        // one query.
        if (entities.Any())
            await _mappingRepository.DeleteAsync(entities);
    }

    /// <summary>
    /// Deletes all mappings.
    /// </summary>
    public async Task DeleteAllAsync()
    {
        // Truncates the whole table. No filter or per-row delete runs, so every mapping goes
        // regardless of representative.
        await _mappingRepository.TruncateAsync();
    }

    /// <summary>
    /// Checks whether a mapping already exists.
    /// </summary>
    /// <param name="customerId">Sales representative customer id.</param>
    /// <param name="targetCustomerId">Target customer id.</param>
    /// <returns>True if exists; otherwise false.</returns>
    public async Task<bool> ExistsAsync(int customerId, int targetCustomerId)
    {
        if (customerId <= 0 || targetCustomerId <= 0)
            return false;

        // Matches the exact pair. A representative mapped to other targets still returns false.
        return await _mappingRepository.Table
            .AnyAsync(x => x.CustomerId == customerId && x.TargetCustomerId == targetCustomerId);
    }
}
