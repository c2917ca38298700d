/*
 * Finds the warehouses that hold enough stock of a product by querying inventory rows with at
 * least the required quantity, then joining them to their warehouse records. The first-match
 * method reuses that list, so both methods apply the same quantity rule and the same normalization
 * of the requested amount.
 */
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;

namespace Fendalia.Nop.Shipping.Services.Implementations;

public class WarehouseStockService : IWarehouseStockService
{
    private readonly IRepository<ProductWarehouseInventory> _pwiRepository;
    private readonly IRepository<global::Nop.Core.Domain.Shipping.Warehouse> _warehouseRepository;

    public WarehouseStockService(IRepository<ProductWarehouseInventory> pwiRepository, IRepository<global::Nop.Core.Domain.Shipping.Warehouse> warehouseRepository)
    {
        _pwiRepository = pwiRepository;
        _warehouseRepository = warehouseRepository;
    }

    public async Task<IList<WarehouseStockInfo>> GetWarehousesWithStockAsync(int productId, int requiredQuantity)
    {
        // Zero or negative quantities are raised to 1, so a request for 0 lists only warehouses
        // with at least one unit in stock.
        if (requiredQuantity <= 0) requiredQuantity = 1;
        var inventories = await _pwiRepository.Table
            .Where(pwi => pwi.ProductId == productId && pwi.StockQuantity >= requiredQuantity)
            .ToListAsync();
        if (!inventories.Any()) return new List<WarehouseStockInfo>();
        // Duplicate warehouse IDs from several inventory rows are collapsed before the warehouse
        // lookup.
        var warehouseIds = inventories.Select(x => x.WarehouseId).Distinct().ToArray();
        if (!warehouseIds.Any()) return new List<WarehouseStockInfo>();
        var warehouses = await _warehouseRepository.Table.Where(w => warehouseIds.Contains(w.Id)).ToListAsync();
        // The inner join drops inventory rows whose warehouse was not found. A warehouse with
        // several matching rows yields several entries.
        return inventories
            .Join(warehouses, inv => inv.WarehouseId, w => w.Id, (inv, w) => new WarehouseStockInfo
            {
                WarehouseId = w.Id,
                WarehouseName = w.Name,
                StockQuantity = inv.StockQuantity,
                Warehouse = w,
            })
            .ToList();
    }

    public async Task<WarehouseStockInfo?> GetFirstWarehouseWithStockAsync(int productId, int requiredQuantity)
    {
        var list = await GetWarehousesWithStockAsync(productId, requiredQuantity);
        // Returns null when no warehouse has enough stock. Otherwise the first entry follows the
        // order the inventory rows came back in, which the query does not fix.
        return list.FirstOrDefault();
    }
}
