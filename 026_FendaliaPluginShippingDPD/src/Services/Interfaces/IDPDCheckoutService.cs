using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.DPD.Services.Interfaces
{
    /// <summary>
    /// Public interface for DPD checkout service operations.
    /// </summary>
    public interface IDPDCheckoutService
    {
        /// <summary>
        /// Saves or updates the selected DPD pickup point for the current customer and shopping cart.
        /// </summary>
        Task SavePickupPointAsync(DPDPickupPointModel model);

        /// <summary>
        /// Saves the shipping address as the pickup point for the current customer and shopping cart.
        /// </summary>
        /// <returns></returns>
        Task SaveShippingAddressAsPickupPointAsync();

        /// <summary>
        /// Builds a dictionary of DPD shipping option types and their associated metadata.
        /// </summary>
        /// <returns>A dictionary containing DPD shipping option types with their metadata.</returns>
        Task<IDictionary<string, OptionTypeInfo>> GetDpdOptionTypesAsync();
    }
}
