/*
 * Stores and queries PPL shipping options through the nopCommerce repository. It also answers
 * whether a shipping method name, or an order's shipping method, belongs to an enabled option.
 * Lookups by name compare PublicName, and lists are sorted by DisplayOrder.
 */
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Nop.Data;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.PPL.Services.Implementations;

public class PPLShippingOptionService : IPPLShippingOptionService
{
    private readonly IRepository<PPLShippingOption> _optionRepository;
    private readonly IShippingService _shippingService;
    private readonly IOrderService _orderService;

    public PPLShippingOptionService(
        IRepository<PPLShippingOption> optionRepository,
        IShippingService shippingService,
        IOrderService orderService)
    {
        _optionRepository = optionRepository;
        _shippingService = shippingService;
        _orderService = orderService;
    }

    public async Task<IList<PPLShippingOption>> GetAllAsync()
    {
        return await _optionRepository.GetAllAsync(query =>
            query.OrderBy(x => x.DisplayOrder));
    }

    public async Task<PPLShippingOption?> GetByIdAsync(int id)
    {
        return await _optionRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// No ordering is applied, so if several options share a PublicName, whichever row the database
    /// returns first is used.
    /// </summary>
    public async Task<PPLShippingOption?> GetByPublicNameAsync(string publicName)
    {
        return await _optionRepository.Table
            .Where(o => o.PublicName == publicName)
            .FirstOrDefaultAsync();
    }
    
    /// <summary>
    /// Returns null when no option has the name, because the Id is projected to a nullable int.
    /// </summary>
    public async Task<int?> GetIdByPublicNameAsync(string publicName)
    {
        return await _optionRepository.Table
            .Where(o => o.PublicName == publicName)
            .Select(o => (int?)o.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Only options that are both enabled and marked as pickup points are returned.
    /// </summary>
    public async Task<IList<PPLShippingOption>> GetAllPickupPointOptionsAsync()
    {
        return await _optionRepository.GetAllAsync(q =>
            q.Where(o => o.PickupPoint && o.Enabled)
                .OrderBy(o => o.DisplayOrder));
    }

    public async Task InsertAsync(PPLShippingOption option)
    {
        await _optionRepository.InsertAsync(option);
    }

    public async Task UpdateAsync(PPLShippingOption option)
    {
        await _optionRepository.UpdateAsync(option);
    }

    public async Task DeleteAsync(PPLShippingOption option)
    {
        await _optionRepository.DeleteAsync(option);
    }

    /// <summary>
    /// Names come back in DisplayOrder because they are read through GetAllAsync; disabled options
    /// are included.
    /// </summary>
    public async Task<IList<string>> GetAllPublicNamesAsync()
    {
        var all = await GetAllAsync();

        return all
            .Select(x => x.PublicName)
            .ToList();
    }

    public async Task<bool> IsPickupPointAsync(string publicName)
    {
        if (string.IsNullOrWhiteSpace(publicName))
            return false;

        // FirstOrDefaultAsync on a bool projection returns false when no enabled option has this
        // name, so unknown names and non-pickup options look the same to callers.
        return await _optionRepository.Table
            .Where(x => x.PublicName == publicName && x.Enabled)
            .Select(x => x.PickupPoint)
            .FirstOrDefaultAsync();
    }
    
    public async Task<bool> IsPPLShippingMethodAsync(string shippingMethodName)
    {
        if (string.IsNullOrWhiteSpace(shippingMethodName))
            return false;

        // Only enabled options count, so disabling an option stops its methods from being
        // recognized.
        var publicNames = await _optionRepository.Table
            .Where(x => x.Enabled)
            .Select(x => x.PublicName)
            .ToListAsync();

        // This is a substring match that ignores case, so a method named "PPL Parcel Box (3 days)"
        // matches an option named "ppl parcel box". An option with an empty public name matches
        // any method.
        return publicNames.Any(name =>
            shippingMethodName.Contains(name, StringComparison.OrdinalIgnoreCase));
    }
    
    public async Task<bool> IsPPLShippingMethodByOrderIdAsync(int orderId)
    {
        // Ids of zero or below and unknown orders return false without further lookups.
        if (orderId <= 0)
            return false;

        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order is null)
            return false;
    
        // The order's stored ShippingMethod text goes through the same name match as
        // IsPPLShippingMethodAsync.
        return await IsPPLShippingMethodAsync(order.ShippingMethod);

    }
}
