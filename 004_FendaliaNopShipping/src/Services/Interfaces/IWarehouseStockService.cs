/*
 * Declares asynchronous lookups of warehouses stocking a product for a required quantity,
 * returning either every matching warehouse or just the first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Nop.Shipping.Presentation.Models;

namespace Fendalia.Nop.Shipping.Services.Interfaces;

public interface IWarehouseStockService
{
    Task<IList<WarehouseStockInfo>> GetWarehousesWithStockAsync(int productId, int requiredQuantity);
    Task<WarehouseStockInfo> GetFirstWarehouseWithStockAsync(int productId, int requiredQuantity);
}
