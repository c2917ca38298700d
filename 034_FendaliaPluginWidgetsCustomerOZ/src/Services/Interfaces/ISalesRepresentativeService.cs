using System.Threading.Tasks;
using System.Collections.Generic;
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Services.Interfaces;

/// <summary>
/// Upkeep of the records that mark customer accounts as sales representatives.
/// </summary>
public interface ISalesRepresentativeService
{
    #region Methods

    /// <summary>
    /// Gets a sales representative by ID
    /// </summary>
    /// <param name="id">Record identifier</param>
    /// <returns>Task with sales representative</returns>
    Task<SalesRepresentative> GetByIdAsync(int id);

    /// <summary>
    /// Gets a sales representative by customer ID
    /// </summary>
    /// <param name="customerId">Customer ID</param>
    /// <returns>Task with sales representative</returns>
    Task<SalesRepresentative> GetByCustomerIdAsync(int customerId);

    /// <summary>
    /// Gets all sales representatives
    /// </summary>
    /// <returns>Task with list of sales representatives</returns>
    Task<IList<SalesRepresentative>> GetAllAsync();

    /// <summary>
    /// Inserts a new sales representative
    /// </summary>
    /// <param name="entity">Entity to insert</param>
    /// <returns>Task with inserted entity</returns>
    Task<SalesRepresentative> InsertAsync(SalesRepresentative entity);

    /// <summary>
    /// Updates a sales representative
    /// </summary>
    /// <param name="entity">Entity to update</param>
    /// <returns>Task with updated entity</returns>
    Task<SalesRepresentative> UpdateAsync(SalesRepresentative entity);

    /// <summary>
    /// Deletes a sales representative
    /// </summary>
    /// <param name="entity">Entity to delete</param>
    /// <returns>Task</returns>
    Task DeleteAsync(SalesRepresentative entity);

    /// <summary>
    /// Deletes a sales representative by ID
    /// </summary>
    /// <param name="id">Record identifier</param>
    /// <returns>Task</returns>
    Task DeleteByIdAsync(int id);

    /// <summary>
    /// Checks if a sales representative exists for a given customer ID
    /// </summary>
    /// <param name="customerId">Customer ID</param>
    /// <returns>Task with boolean result</returns>
    Task<bool> ExistsByCustomerIdAsync(int customerId);
    #endregion
} 
