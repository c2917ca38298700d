using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Interfaces
{
    public interface IPacketaCheckoutService
    {
        /// <summary>
        /// Saves the selected pickup point in the current order
        /// </summary>
        /// <param name="model"></param>
        Task SavePickupPointAsync(PacketaPickupPointModel model);

        /// <summary>
        /// Saves shipping address as a pickup point in the current order
        /// </summary>
        Task SaveShippingAddressAsPickupPointAsync();
        /// <summary>
        /// Returns option types keyed by name as loosely typed values.
        /// </summary>
        Task<IDictionary<string, object>> GetPacketaOptionTypesAsync();
    }
}
