namespace Fendalia.Nop.Shipping.Presentation.Models;

/// <summary>
/// A warehouse together with the stock of one product it holds.
/// </summary>
public class WarehouseStockInfo
{
    public int WarehouseId { get; set; }

    public string WarehouseName { get; set; }

    public int StockQuantity { get; set; }

    public global::Nop.Core.Domain.Shipping.Warehouse Warehouse { get; set; }
}
