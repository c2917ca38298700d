using System.Threading.Tasks;
using System.Collections.Generic;
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Services.Interfaces;

/// <summary>
/// Upkeep of representative-to-customer links; CustomerId is the representative's customer account,
/// while TargetCustomerId is the customer being looked after.
/// </summary>
public interface ISalesRepresentativeCustomerMappingService
{
    #region Methods

    /// <summary>
    /// Gets a sales representative customer mapping by ID
    /// </summary>
    /// <param name="id">Record identifier</param>
    /// <returns>Task with sales representative customer mapping</returns>
    Task<SalesRepresentativeCustomerMapping> GetByIdAsync(int id);

    /// <summary>
    /// Gets all sales representative customer mappings
    /// </summary>
    /// <returns>Task with list of mappings</returns>
    Task<IList<SalesRepresentativeCustomerMapping>> GetAllAsync();

    /// <summary>
    /// Gets sales representative customer mappings by source sales representative customer ID
    /// </summary>
    /// <param name="salesRepresentativeCustomerId">Source sales representative customer ID</param>
    /// <returns>Task with list of mappings</returns>
    Task<IList<SalesRepresentativeCustomerMapping>> GetBySalesRepresentativeCustomerIdAsync(int salesRepresentativeCustomerId);

    /// <summary>
    /// Gets mappings by target customer ID
    /// </summary>
    /// <param name="targetCustomerId">Target customer ID</param>
    /// <returns>Task with list of mappings</returns>
    Task<IList<SalesRepresentativeCustomerMapping>> GetByTargetCustomerIdAsync(int targetCustomerId);

    /// <summary>
    /// Inserts a new sales representative customer mapping
    /// </summary>
    /// <param name="entity">Entity to insert</param>
    /// <returns>Task with inserted entity</returns>
    Task<SalesRepresentativeCustomerMapping> InsertAsync(SalesRepresentativeCustomerMapping entity);

    /// <summary>
    /// Inserts multiple sales representative customer mappings in batch
    /// </summary>
    /// <param name="entities">Entities to insert</param>
    /// <returns>Task</returns>
    Task InsertAsync(IList<SalesRepresentativeCustomerMapping> entities);

    /// <summary>
    /// Updates a sales representative customer mapping
    /// </summary>
    /// <param name="entity">Entity to update</param>
    /// <returns>Task with updated entity</returns>
    Task<SalesRepresentativeCustomerMapping> UpdateAsync(SalesRepresentativeCustomerMapping entity);

    /// <summary>
    /// Deletes a sales representative customer mapping
    /// </summary>
    /// <param name="entity">Entity to delete</param>
    /// <returns>Task</returns>
    Task DeleteAsync(SalesRepresentativeCustomerMapping entity);

    /// <summary>
    /// Deletes a sales representative customer mapping by ID
    /// </summary>
    /// <param name="id">Record identifier</param>
    /// <returns>Task</returns>
    Task DeleteByIdAsync(int id);

    /// <summary>
    /// Deletes mappings by source sales representative customer ID
    /// </summary>
    /// <param name="salesRepresentativeCustomerId">Source sales representative customer ID</param>
    /// <returns>Task</returns>
    Task DeleteBySalesRepresentativeCustomerIdAsync(int salesRepresentativeCustomerId);

    /// <summary>
    /// Deletes all mappings
    /// </summary>
    /// <returns>Task</returns>
    Task DeleteAllAsync();

    /// <summary>
    /// Checks if a mapping exists for the given customers
    /// </summary>
    /// <param name="customerId">Source customer ID</param>
    /// <param name="targetCustomerId">Target customer ID</param>
    /// <returns>Task with boolean result</returns>
    Task<bool> ExistsAsync(int customerId, int targetCustomerId);
    #endregion
} 
