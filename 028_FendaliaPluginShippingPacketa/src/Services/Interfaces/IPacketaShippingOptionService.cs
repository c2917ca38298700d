/*
 * Stores Packeta shipping options and looks them up by ID or public name; the boolean queries let
 * callers check whether a shipping method name or an order is Packeta's, or whether an option is a
 * pickup point.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
public interface IPacketaShippingOptionService
{
    Task<IList<PacketaShippingOption>> GetAllAsync();
    Task<PacketaShippingOption> GetByIdAsync(int id);
    Task<PacketaShippingOption> GetByPublicNameAsync(string publicName);
    /// <summary>
    /// Gives back a nullable ID rather than the whole option.
    /// </summary>
    Task<int?> GetIdByPublicNameAsync(string publicName);
    Task<IList<PacketaShippingOption>> GetAllPickupPointOptionsAsync();
    Task InsertAsync(PacketaShippingOption option);
    Task UpdateAsync(PacketaShippingOption option);
    Task DeleteAsync(PacketaShippingOption option);
    Task DeleteAsync(int id);
    Task DeleteAllRelatedShippingMethodsAsync();
    Task<IList<string>> GetAllPublicNamesAsync();
    Task<bool> IsPickupPointAsync(string publicName);
    Task<bool> IsPacketaShippingMethodAsync(string shippingMethodName);
    Task<bool> IsPacketaShippingMethodByOrderIdAsync(int orderId);
}
