/*
 * Contract for storing and looking up PacketaShippingOption records, mostly by public name. The
 * consumers here call IsPacketaShippingMethodAsync with an order's shipping method name,
 * IsPacketaShippingMethodByOrderIdAsync, and GetIdByPublicNameAsync, whose nullable result the
 * order consumer turns into 0.
 */
using Fendalia.Plugin.Shipping.Packeta.Domain;

namespace Fendalia.Plugin.Shipping.Packeta.Services;

public interface IPacketaShippingOptionService
{
    Task<IList<PacketaShippingOption>> GetAllAsync();
    Task<PacketaShippingOption> GetByIdAsync(int id);
    Task<PacketaShippingOption?> GetByPublicNameAsync(string publicName);
    Task<int?> GetIdByPublicNameAsync(string publicName);
    Task InsertAsync(PacketaShippingOption option);
    Task UpdateAsync(PacketaShippingOption option);
    Task DeleteAsync(PacketaShippingOption option);
    Task DeleteAllRelatedShippingMethodsAsync();
    Task<bool> IsPickupPointAsync(string publicName);
    Task<IList<string>> GetAllPublicNamesAsync();
    Task<bool> IsPacketaShippingMethodAsync(string shippingMethodName);
    Task<bool> IsPacketaShippingMethodByOrderIdAsync(int orderId);
    Task<IList<PacketaShippingOption>> GetAllPickupPointOptionsAsync();
}
