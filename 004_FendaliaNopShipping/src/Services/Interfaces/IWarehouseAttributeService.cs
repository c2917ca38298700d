using Nop.Core.Domain.Shipping;


namespace Fendalia.Nop.Shipping.Services.Interfaces
{
    /// <summary>
    /// Service interface for managing warehouse attributes.
    /// </summary>
    public interface IWarehouseAttributeService
    {
        /// <summary>
        /// Gets PacketaAddressId attribute for a warehouse.
        /// </summary>
        /// <param name="warehouseId">Warehouse identifier.</param>
        /// <returns>Packeta address ID or empty string.</returns>
        Task<string> GetPacketaAddressIdAsync(int warehouseId);

        /// <summary>
        /// Sets PacketaAddressId attribute for a warehouse.
        /// </summary>
        /// <param name="warehouseId">Warehouse identifier.</param>
        /// <param name="packetaAddressId">Packeta address ID.</param>
        Task SetPacketaAddressIdAsync(int warehouseId, string packetaAddressId);

        /// <summary>
        /// Gets the default warehouse.
        /// </summary>
        /// <returns>Default warehouse or null.</returns>
        Task<Warehouse?> GetDefaultWarehouseAsync();

        /// <summary>
        /// Clears IsDefault flag from all warehouses except the specified one.
        /// </summary>
        /// <param name="warehouseId">Warehouse identifier to exclude.</param>
        Task ClearDefaultWarehouseAsync(int warehouseId);

        /// <summary>
        /// Sets IsDefault flag for a warehouse.
        /// </summary>
        /// <param name="warehouseId">Warehouse identifier.</param>
        Task SetDefaultWarehouseAsync(int warehouseId);

        /// <summary>
        /// Checks if a warehouse is marked as default.
        /// </summary>
        /// <param name="warehouseId">Warehouse identifier.</param>
        /// <returns>True if warehouse is default, false otherwise.</returns>
        Task<bool> IsWarehouseDefaultAsync(int warehouseId);
    }
}
