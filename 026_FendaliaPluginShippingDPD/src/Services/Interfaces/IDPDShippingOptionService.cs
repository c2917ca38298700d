using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.DPD.Services.Interfaces
{
    /// <summary>
    /// Data access for DPD shipping options. Options are looked up by ID or by public name, and the
    /// public name is also what links an order's shipping method to a DPD option. Renaming an
    /// option's public name therefore changes whether existing orders and the checkout still
    /// recognise it as a DPD or pickup point method. The name based lookups are only reliable if
    /// public names stay unique, since a lookup by name returns a single option.
    /// </summary>
    public interface IDPDShippingOptionService
    {
        /// <summary>
        /// Asynchronously retrieves all DPD shipping options.
        /// </summary>
        /// <returns></returns>
        Task<IList<DPDShippingOption>> GetAllAsync();

        /// <summary>
        /// Asynchronously retrieves a DPD shipping option based on ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<DPDShippingOption> GetByIdAsync(int id);

        /// <summary>
        /// Retrieves a DPD shipping option by its public name.
        /// </summary>
        /// <param name="publicName"></param>
        /// <returns></returns>
        Task<DPDShippingOption> GetByPublicNameAsync(string publicName);

        /// <summary>
        /// Retrieves the ID of a DPD shipping option by its public name.
        /// </summary>
        /// <param name="publicName"></param>
        /// <returns></returns>
        Task<int?> GetIdByPublicNameAsync(string publicName);

        /// <summary>
        /// Inserts a new DPD shipping option into the database.
        /// </summary>
        Task InsertAsync(DPDShippingOption option);

        /// <summary>
        /// Updates an existing DPD shipping option in the database.
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        Task UpdateAsync(DPDShippingOption option);

        /// <summary>
        /// Deletes a DPD shipping option from the database.
        /// </summary>
        Task DeleteAsync(DPDShippingOption option);

        /// <summary>
        /// Retrieves all pickup point DPD shipping options.
        /// </summary>
        /// <returns></returns>
        Task<IList<DPDShippingOption>> GetAllPickupPointOptionsAsync();

        /// <summary>
        /// Retrieves all public names of DPD shipping options.
        /// </summary>
        /// <returns></returns>
        Task<IList<string>> GetAllPublicNamesAsync();

        /// <summary>
        /// Retrieves whether a public name is a pickup point option
        /// </summary>
        /// <returns></returns>
        Task<bool> IsPickupPointAsync(string publicName);

        /// <summary>
        /// Checks if the shipping method exists among DPD options by name.
        /// </summary>
        /// <param name="shippingMethodName"></param>
        /// <returns></returns>
        Task<bool> IsDPDShippingMethodAsync(string shippingMethodName);

        /// <summary>
        /// Checks if the shipping method for an order is a DPD shipping method.
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        Task<bool> IsDPDShippingMethodByOrderIdAsync(int orderId);
    }
}
