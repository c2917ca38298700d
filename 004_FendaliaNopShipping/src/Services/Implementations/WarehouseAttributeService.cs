/*
 * Reads and writes two per-warehouse settings stored as generic attributes: a Packeta address ID
 * string and a default-warehouse flag. Each method loads the warehouse by ID first, then reads or
 * saves the attribute on that entity. The getters and the clear method return null, false or
 * nothing for a non-positive or unknown ID, while both setters throw. Setting a default clears the
 * flag on every other warehouse that has it, so the target ends up as the only flagged warehouse.
 */
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Fendalia.Nop.Shipping.Services.Interfaces;

namespace Fendalia.Nop.Shipping.Services.Implementations;

/// <summary>
/// Služba pro čtení a ukládání generických atributů skladů.
/// </summary>
public sealed class WarehouseAttributeService : IWarehouseAttributeService
{
    private readonly IRepository<Warehouse> _warehouseRepository;
    private readonly IGenericAttributeService _genericAttributeService;

    public WarehouseAttributeService(IRepository<Warehouse> warehouseRepository, IGenericAttributeService genericAttributeService)
    {
        _warehouseRepository = warehouseRepository;
        _genericAttributeService = genericAttributeService;
    }

    public async Task<string?> GetPacketaAddressIdAsync(int warehouseId)
    {
        if (warehouseId <= 0) return null;
        var warehouse = await _warehouseRepository.GetByIdAsync(warehouseId, null, true);
        if (warehouse is null) return null;
        var val = await _genericAttributeService.GetAttributeAsync<string>(warehouse, FendaliaShippingDefaults.WarehouseAttributeKey_PacketaAddressId);
        // Whitespace-only values count as absent, so a stored "  " reads as null and " X1 " reads
        // as "X1".
        return string.IsNullOrWhiteSpace(val) ? null : val.Trim();
    }

    public async Task SetPacketaAddressIdAsync(int warehouseId, string? packetaAddressId)
    {
        if (warehouseId <= 0) throw new ArgumentOutOfRangeException(nameof(warehouseId));
        var warehouse = await _warehouseRepository.GetByIdAsync(warehouseId, null, true)
            ?? throw new InvalidOperationException($"Warehouse {warehouseId} not found.");
        // Blank input is normalized to null, which matches the getter treating whitespace as no
        // value.
        var toSave = string.IsNullOrWhiteSpace(packetaAddressId) ? null : packetaAddressId.Trim();
        await _genericAttributeService.SaveAttributeAsync(warehouse, FendaliaShippingDefaults.WarehouseAttributeKey_PacketaAddressId, toSave);
    }

    public async Task<bool> IsWarehouseDefaultAsync(int warehouseId)
    {
        if (warehouseId <= 0) return false;
        var warehouse = await _warehouseRepository.GetByIdAsync(warehouseId, null, true);
        if (warehouse is null) return false;
        // A warehouse with no stored flag reads as false, the default for bool.
        return await _genericAttributeService.GetAttributeAsync<bool>(warehouse, FendaliaShippingDefaults.WarehouseAttributeKey_DefaultWarehouse);
    }

    public async Task SetDefaultWarehouseAsync(int warehouseId)
    {
        if (warehouseId <= 0) throw new ArgumentOutOfRangeException(nameof(warehouseId));
        var targetWarehouse = await _warehouseRepository.GetByIdAsync(warehouseId, null, true)
            ?? throw new InvalidOperationException($"Warehouse {warehouseId} not found.");

        // Every warehouse is loaded and each flag is read separately, so this makes one attribute
        // read per warehouse.
        var allWarehouses = await _warehouseRepository.Table.ToListAsync();
        foreach (var warehouse in allWarehouses)
        {
            var isDefault = await _genericAttributeService.GetAttributeAsync<bool>(warehouse, FendaliaShippingDefaults.WarehouseAttributeKey_DefaultWarehouse);
            // Only other warehouses that currently have the flag are rewritten. The target is
            // saved as true afterwards, whatever its current value.
            if (isDefault && warehouse.Id != warehouseId)
            {
                await _genericAttributeService.SaveAttributeAsync(warehouse, FendaliaShippingDefaults.WarehouseAttributeKey_DefaultWarehouse, false);
            }
        }

        await _genericAttributeService.SaveAttributeAsync(targetWarehouse, FendaliaShippingDefaults.WarehouseAttributeKey_DefaultWarehouse, true);
    }

    public async Task ClearDefaultWarehouseAsync(int warehouseId)
    {
        // Unlike SetDefaultWarehouseAsync, this ignores invalid or unknown IDs instead of
        // throwing.
        if (warehouseId <= 0) return;
        var warehouse = await _warehouseRepository.GetByIdAsync(warehouseId, null, true);
        if (warehouse is null) return;
        await _genericAttributeService.SaveAttributeAsync(warehouse, FendaliaShippingDefaults.WarehouseAttributeKey_DefaultWarehouse, false);
    }

    public async Task<Warehouse?> GetDefaultWarehouseAsync()
    {
        var all = await _warehouseRepository.Table.ToListAsync();
        // If several warehouses carry the flag, the first one in the table's enumeration order
        // wins. Null means no warehouse is flagged.
        foreach (var warehouse in all)
        {
            var isDefault = await _genericAttributeService.GetAttributeAsync<bool>(warehouse, FendaliaShippingDefaults.WarehouseAttributeKey_DefaultWarehouse);
            if (isDefault) return warehouse;
        }

        return null;
    }
}
