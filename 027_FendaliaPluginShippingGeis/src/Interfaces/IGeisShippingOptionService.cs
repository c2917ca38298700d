/*
 * Contract for reading and writing Geis shipping options. It covers lookups by id or public name,
 * insert, update and delete, and the options that offer pickup points. It also checks whether a
 * shipping method name, or the method on an order, belongs to Geis.
 */
using Fendalia.Plugin.Shipping.Geis.Domain;


namespace Fendalia.Plugin.Shipping.Geis.Interfaces
{
    public interface IGeisShippingOptionService
    {
        Task<IList<GeisShippingOption>> GetAllAsync();
        Task<GeisShippingOption> GetByIdAsync(int id);        
        Task<GeisShippingOption> GetByPublicNameAsync(string publicName);
        
        /// <summary>
        /// The nullable id leaves room for a name with no matching option.
        /// </summary>
        Task<int?> GetIdByPublicNameAsync(string publicName);

        Task InsertAsync(GeisShippingOption option);

        Task UpdateAsync(GeisShippingOption option);
        
        Task DeleteAsync(GeisShippingOption option);


        Task<IList<GeisShippingOption>> GetAllPickupPointOptionsAsync();
        Task<IList<string>> GetAllPublicNamesAsync();
        Task<bool> IsGeisShippingMethodAsync(string shippingMethodName);
        Task<bool> IsGeisShippingMethodByOrderIdAsync(int orderId);


    }


}
