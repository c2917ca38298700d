/*
 * Picks and locates a shipping warehouse. FindCommonWarehouseForOrderAsync asks the stock service,
 * product by product, which warehouses hold the required quantity, and intersects those sets.
 * GetWarehouseAddressAsync loads a chosen warehouse's address and country. CreateFromWarehouse
 * wraps a plain warehouse in the same WarehouseStockInfo shape. Lookup failures are logged as
 * warnings under the logContext prefix and returned as null results.
 */
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Shipping;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Logging;

using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;

namespace Fendalia.Nop.Shipping.Helpers
{
    /// <summary>
    /// Helper methods for working with warehouses and their addresses.
    /// </summary>
    public static class WarehouseHelper
    {
        /// <summary>
        /// Finds a common warehouse that contains stock for all products in the order items
        /// with the required quantities.
        /// </summary>
        public static async Task<WarehouseStockInfo?> FindCommonWarehouseForOrderAsync(
            IWarehouseStockService warehouseStockService,
            ILogger logger,
            int orderId,
            Dictionary<int, int> requiredByProduct,
            string? logContext = null)
        {
            var prefix = string.IsNullOrWhiteSpace(logContext) ? nameof(WarehouseHelper) : logContext;

            if (warehouseStockService == null)
                throw new ArgumentNullException(nameof(warehouseStockService));

            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            var stockByProduct = new Dictionary<int, IList<WarehouseStockInfo>>();
            // Stays null until the first product with a positive quantity; from then on it holds
            // the ids of warehouses able to supply every product seen so far.
            HashSet<int>? commonWarehouseIds = null;

            foreach (var (productId, requiredQty) in requiredByProduct)
            {
                // Non-positive quantities are skipped, so they never narrow the candidate set.
                if (requiredQty <= 0)
                    continue;

                var warehouses = await warehouseStockService.GetWarehousesWithStockAsync(productId, requiredQty);

                // A single product with no qualifying warehouse ends the search with null, since
                // then no warehouse can ship the whole order.
                if (warehouses == null || warehouses.Count == 0)
                {
                    await logger.WarningAsync(
                        $"{prefix}: produkt {productId} není v žádném skladu v požadovaném množství ({requiredQty}).");

                    return null;
                }

                var warehouseIds = warehouses
                    .Select(static s => s.WarehouseId)
                    .ToHashSet();

                stockByProduct[productId] = warehouses;

                if (commonWarehouseIds == null)
                {
                    commonWarehouseIds = warehouseIds;
                }
                else
                {
                    // Example: product 1 in warehouses {1,2,3}, product 2 in {2,3} and product 3
                    // in {3} narrow the set to {3}. An empty intersection returns null at once.
                    commonWarehouseIds.IntersectWith(warehouseIds);

                    if (commonWarehouseIds.Count == 0)
                    {
                        return null;
                    }
                }
            }

            // Walks the stored stock entries in the dictionary's enumeration order and returns the
            // first whose warehouse is in the common set. With several common warehouses, the pick
            // depends on that order and not on stock levels.
            return stockByProduct.Values
                .SelectMany(static w => w)
                .First(w => commonWarehouseIds!.Contains(w.WarehouseId));
        }

        /// <summary>
        /// Gets the stored warehouse address for a specific warehouse.
        /// </summary>
        public static async Task<(Address? Address, Country? Country)> GetWarehouseAddressAsync(
            IAddressService addressService,
            ICountryService countryService,
            ILogger logger,
            WarehouseStockInfo warehouseInfo,
            int orderId,
            string? logContext = null)
        {
            // A null info or warehouse is logged with the order id and yields (null, null) instead
            // of throwing.
            if (warehouseInfo == null || warehouseInfo.Warehouse == null)
            {
                var prefix = string.IsNullOrWhiteSpace(logContext) ? nameof(WarehouseHelper) : logContext;
                await logger.WarningAsync(
                    $"{prefix}: warehouseInfo nebo Warehouse je null (orderId={orderId}).");

                return (null, null);
            }

            var warehouse = warehouseInfo.Warehouse;
            var prefixLog = string.IsNullOrWhiteSpace(logContext) ? nameof(WarehouseHelper) : logContext;

            // An AddressId of zero or less counts as no stored address, so no lookup is made.
            if (warehouse.AddressId <= 0)
            {
                await logger.WarningAsync(
                    $"{prefixLog}: skladId={warehouse.Id} nemá platnou AddressId (orderId={orderId}).");

                return (null, null);
            }

            var address = await addressService.GetAddressByIdAsync(warehouse.AddressId);

            if (address == null)
            {
                await logger.WarningAsync(
                    $"{prefixLog}: adresa pro warehouseId={warehouse.Id} (orderId={orderId}) nenalezena.");

                return (null, null);
            }

            // Country stays null when the address has no CountryId, and the address is still
            // returned.
            Country? country = null;
            if (address.CountryId.HasValue)
            {
                country = await countryService.GetCountryByIdAsync(address.CountryId.Value);
            }

            return (address, country);
        }

        /// <summary>
        /// Creates a new <see cref="WarehouseStockInfo"/> from a warehouse. Useful as a fallback.
        /// </summary>
        public static WarehouseStockInfo CreateFromWarehouse(Warehouse warehouse)
        {
            // StockQuantity 0 marks that no stock lookup stands behind this entry.
            return new WarehouseStockInfo
            {
                WarehouseId = warehouse.Id,
                WarehouseName = warehouse.Name,
                Warehouse = warehouse,
                StockQuantity = 0
            };
        }
    }
}
