/*
 * Stores and looks up Geis shipping options through the nopCommerce repository, and decides
 * whether an order's shipping method is one of them. Lookups by public name compare exactly inside
 * the database query. IsGeisShippingMethodAsync instead counts a method name as a match when any
 * enabled option's public name appears in it, ignoring case. IsGeisShippingMethodByOrderIdAsync
 * loads the order and passes its ShippingMethod to that check. Lists are sorted by DisplayOrder,
 * and the pickup-point list also keeps only enabled options.
 */
using Fendalia.Plugin.Shipping.Geis.Domain;
using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Nop.Data;
using Nop.Services.Orders;

namespace Fendalia.Plugin.Shipping.Geis.Services;

/// <summary>
/// Data access for the Geis shipping options plus checks that tie an order's shipping method name
/// to these options by public name.
/// </summary>
public class GeisShippingOptionService : IGeisShippingOptionService
{
    private readonly IRepository<GeisShippingOption> _optionRepository;
    private readonly IOrderService _orderService;

    public GeisShippingOptionService(IRepository<GeisShippingOption> optionRepository, IOrderService orderService)
    {
        _optionRepository = optionRepository;
        _orderService = orderService;
    }

    /// <summary>
    /// Sorted ascending by DisplayOrder, which also fixes the order of the names
    /// GetAllPublicNamesAsync returns.
    /// </summary>
    public async Task<IList<GeisShippingOption>> GetAllAsync() =>
        await _optionRepository.GetAllAsync(query => query.OrderBy(x => x.DisplayOrder));

    public async Task<GeisShippingOption> GetByIdAsync(int id) => await _optionRepository.GetByIdAsync(id);

    public async Task<GeisShippingOption> GetByPublicNameAsync(string publicName) =>
        await _optionRepository.Table.Where(o => o.PublicName == publicName).FirstOrDefaultAsync();

    /// <summary>
    /// The cast to int? makes a name with no option come back as null rather than 0.
    /// </summary>
    public async Task<int?> GetIdByPublicNameAsync(string publicName) =>
        await _optionRepository.Table.Where(o => o.PublicName == publicName).Select(o => (int?)o.Id).FirstOrDefaultAsync();

    public async Task InsertAsync(GeisShippingOption option) => await _optionRepository.InsertAsync(option);

    public async Task UpdateAsync(GeisShippingOption option) => await _optionRepository.UpdateAsync(option);

    public async Task DeleteAsync(GeisShippingOption option) => await _optionRepository.DeleteAsync(option);

    public async Task<IList<GeisShippingOption>> GetAllPickupPointOptionsAsync() =>
        await _optionRepository.GetAllAsync(q => q.Where(o => o.PickupPoint && o.Enabled).OrderBy(o => o.DisplayOrder));

    public async Task<IList<string>> GetAllPublicNamesAsync() =>
        (await GetAllAsync()).Select(x => x.PublicName).ToList();

    /// <summary>
    /// A method name matches when it contains the public name of an enabled option, ignoring case.
    /// </summary>
    public async Task<bool> IsGeisShippingMethodAsync(string shippingMethodName)
    {
        if (string.IsNullOrWhiteSpace(shippingMethodName))
            return false;

        // Example: an enabled option named Geis Parcel matches the method name geis parcel - home
        // delivery. Disabled options never match.
        var publicNames = await _optionRepository.Table.Where(x => x.Enabled).Select(x => x.PublicName).ToListAsync();
        return publicNames.Any(name => shippingMethodName.Contains(name, StringComparison.OrdinalIgnoreCase));
    }

    public async Task<bool> IsGeisShippingMethodByOrderIdAsync(int orderId)
    {
        // Ids of 0 or below return false without loading an order. An order that cannot be found
        // also gives false.
        if (orderId <= 0)
            return false;

        var order = await _orderService.GetOrderByIdAsync(orderId);
        return order is not null && await IsGeisShippingMethodAsync(order.ShippingMethod);
    }
}
