using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Fendalia.Plugin.Widgets.CustomerOZ.Services.Interfaces;
using Nop.Data;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Services.Implementations;

/// <summary>
/// Service implementation for managing sales representatives.
/// </summary>
public class SalesRepresentativeService : ISalesRepresentativeService
{
    private readonly IRepository<SalesRepresentative> _salesRepresentativeRepository;

    public SalesRepresentativeService(
        IRepository<SalesRepresentative> salesRepresentativeRepository)
    {
        _salesRepresentativeRepository = salesRepresentativeRepository;
    }

    /// <summary>
    /// Gets a sales representative by its id.
    /// </summary>
    /// <param name="id">Sales representative id.</param>
    /// <returns>The sales representative or null if not found.</returns>
    public async Task<SalesRepresentative?> GetByIdAsync(int id)
    {
        // Non-positive ids return null without touching the repository.
        if (id <= 0)
            return null;

        return await _salesRepresentativeRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Gets a sales representative by customer id.
    /// </summary>
    /// <param name="customerId">Customer id.</param>
    /// <returns>The sales representative or null if not found.</returns>
    public async Task<SalesRepresentative?> GetByCustomerIdAsync(int customerId)
    {
        if (customerId <= 0)
            return null;

        // Returns the first match. The synchronization service inserts only customer ids it did
        // not already find, so repeated syncs do not add a second row for one customer.
        return await _salesRepresentativeRepository.Table
            .FirstOrDefaultAsync(x => x.CustomerId == customerId);
    }

    /// <summary>
    /// Gets all sales representatives.
    /// </summary>
    /// <returns>List of all sales representatives.</returns>
    public async Task<IList<SalesRepresentative>> GetAllAsync()
    {
        // Ordered by Id so callers see representatives in insertion order of their keys.
        return await _salesRepresentativeRepository.Table
            .OrderBy(x => x.Id)
            .ToListAsync();
    }

    /// <summary>
    /// Inserts a new sales representative.
    /// </summary>
    /// <param name="entity">Sales representative to insert.</param>
    /// <returns>The inserted sales representative.</returns>
    public async Task<SalesRepresentative?> InsertAsync(SalesRepresentative entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await _salesRepresentativeRepository.InsertAsync(entity);
        return entity;
    }

    /// <summary>
    /// Updates an existing sales representative.
    /// </summary>
    /// <param name="entity">Sales representative to update.</param>
    /// <returns>The updated sales representative.</returns>
    public async Task<SalesRepresentative> UpdateAsync(SalesRepresentative entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await _salesRepresentativeRepository.UpdateAsync(entity);
        return entity;
    }

    /// <summary>
    /// Deletes an existing sales representative.
    /// </summary>
    /// <param name="entity">Sales representative to delete.</param>
    public async Task DeleteAsync(SalesRepresentative entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await _salesRepresentativeRepository.DeleteAsync(entity);
    }

    /// <summary>
    /// Deletes a sales representative by id.
    /// </summary>
    /// <param name="id">Sales representative id.</param>
    public async Task DeleteByIdAsync(int id)
    {
        var entity = await GetByIdAsync(id);
        if (entity != null)
            await _salesRepresentativeRepository.DeleteAsync(entity);
    }

    /// <summary>
    /// Checks whether a sales representative exists for a customer.
    /// </summary>
    /// <param name="customerId">Customer id.</param>
    /// <returns>True if exists; otherwise false.</returns>
    public async Task<bool> ExistsByCustomerIdAsync(int customerId)
    {
        // Non-positive customer ids are treated as not existing.
        if (customerId <= 0)
            return false;

        return await _salesRepresentativeRepository.Table.AnyAsync(x => x.CustomerId == customerId);
    }
}
