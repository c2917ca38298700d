/*
 * Reads and writes Packeta shipping options through the platform repository. Options are linked to
 * platform shipping methods and orders only by their PublicName text, and that name drives the
 * pickup-point lookups, the identification of Packeta methods, and the cleanup of platform
 * shipping methods.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Nop.Data;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Implementations;

public class PacketaShippingOptionService(
    IRepository<PacketaShippingOption> optionRepository,
    IShippingService shippingService,
    IOrderService orderService)
    : IPacketaShippingOptionService
{
    public async Task<IList<PacketaShippingOption>> GetAllAsync()
    {
        // Results are ordered by DisplayOrder.
        return await optionRepository.GetAllAsync(query => query.OrderBy(x => x.DisplayOrder));
    }

    public async Task<PacketaShippingOption?> GetByIdAsync(int id)
    {
        return await optionRepository.GetByIdAsync(id);
    }

    public async Task<PacketaShippingOption?> GetByPublicNameAsync(string publicName)
    {
        return await optionRepository.Table
            .Where(o => o.PublicName == publicName)
            .FirstOrDefaultAsync();
    }

    public async Task<int?> GetIdByPublicNameAsync(string publicName)
    {
        // The cast to int? makes "no match" return null instead of 0.
        return await optionRepository.Table
            .Where(o => o.PublicName == publicName)
            .Select(o => (int?)o.Id)
            .FirstOrDefaultAsync();
    }

    public async Task<IList<PacketaShippingOption>> GetAllPickupPointOptionsAsync()
    {
        return await optionRepository.GetAllAsync(q => q
            .Where(o => o.PickupPoint && o.Enabled)
            .OrderBy(o => o.DisplayOrder));
    }

    public async Task InsertAsync(PacketaShippingOption option)
    {
        await optionRepository.InsertAsync(option);
    }

    public async Task UpdateAsync(PacketaShippingOption option)
    {
        await optionRepository.UpdateAsync(option);
    }

    public async Task DeleteAsync(PacketaShippingOption option)
    {
        await optionRepository.DeleteAsync(option);
    }

    public async Task DeleteAsync(int id)
    {
        // An unknown id is silently ignored.
        var option = await GetByIdAsync(id);
        if (option != null)
            await DeleteAsync(option);
    }

    public async Task DeleteAllRelatedShippingMethodsAsync()
    {
        var allOptions = await GetAllAsync();
        // Names are matched case-insensitively, so a platform method "packeta box" is deleted for
        // an option named "Packeta Box". Only options still stored are considered, so this has to
        // run before the options themselves are deleted.
        var packetaNames = allOptions.Select(x => x.PublicName).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var methods = await shippingService.GetAllShippingMethodsAsync();
        var toDelete = methods
            .Where(m => packetaNames.Contains(m.Name))
            .ToList();

        foreach (var method in toDelete)
        {
            await shippingService.DeleteShippingMethodAsync(method);
        }
    }

    public async Task<IList<string>> GetAllPublicNamesAsync()
    {
        var all = await GetAllAsync();
        return all.Select(x => x.PublicName).ToList();
    }

    public async Task<bool> IsPickupPointAsync(string publicName)
    {
        if (string.IsNullOrWhiteSpace(publicName))
            return false;

        // Disabled options count as not found. With no matching row, FirstOrDefault on a bool
        // yields false.
        return await optionRepository.Table
            .Where(x => x.PublicName == publicName && x.Enabled)
            .Select(x => x.PickupPoint)
            .FirstOrDefaultAsync();
    }

    public async Task<bool> IsPacketaShippingMethodAsync(string shippingMethodName)
    {
        if (string.IsNullOrWhiteSpace(shippingMethodName))
            return false;

        var enabledNames = await optionRepository.Table
            .Where(x => x.Enabled)
            .Select(x => x.PublicName)
            .ToListAsync();

        // This is a case-insensitive substring test, so an order method named "Packeta Home
        // (Express)" matches an enabled option named "Packeta Home". The enabled names are loaded
        // first and compared in memory.
        return enabledNames.Any(name => shippingMethodName.Contains(name, StringComparison.OrdinalIgnoreCase));
    }

    public async Task<bool> IsPacketaShippingMethodByOrderIdAsync(int orderId)
    {
        // A non-positive id or a missing order is treated as not Packeta.
        if (orderId <= 0)
            return false;

        var order = await orderService.GetOrderByIdAsync(orderId);
        if (order is null)
            return false;

        return await IsPacketaShippingMethodAsync(order.ShippingMethod);
    }
}
