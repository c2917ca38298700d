using Fendalia.Plugin.Shipping.Packeta.Domain;
using Nop.Data;
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.Packeta.Services;
using Nop.Core;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Task = System.Threading.Tasks.Task;

namespace Fendalia.Plugin.Shipping.Packeta.Services;
/// <summary>
///     Represents the Packeta shipping option service
/// </summary>
public class PacketaShippingOptionService : IPacketaShippingOptionService
{
    private readonly IShippingService _shippingService;
    private readonly IOrderService _orderService;
    private readonly IRepository<PacketaShippingOption> _optionRepository;

    /// <summary>
    ///     Ctor
    /// </summary>
    /// <param name="optionRepository">Shipping option repository</param>
    /// <param name="shippingService">Shipping service</param>
    /// <param name="orderService">Order service</param>
    public PacketaShippingOptionService(
        IRepository<PacketaShippingOption> optionRepository,
        IShippingService shippingService,
        IOrderService orderService)
    {
        _optionRepository = optionRepository;
        _shippingService = shippingService;
        _orderService = orderService;
    }

    /// <summary>
    ///     Gets all shipping options that are synchronized by the plugin
    /// </summary>
    /// <returns>List of shipping options</returns>
    public virtual async Task<IList<PacketaShippingOption>> GetAllAsync()
    {
        var options = await _optionRepository.GetAllAsync(query =>
        {
            // Options are returned in DisplayOrder, which the pickup point list and public name
            // list inherit.
            return query.OrderBy(x=>x.DisplayOrder);
        });
        return options;
    }

    /// <summary>
    ///     Gets a shipping option
    /// </summary>
    /// <param name="id">Identifier</param>
    /// <returns>Shipping option</returns>
    public virtual async Task<PacketaShippingOption?> GetByIdAsync(int id)
    {
        return await _optionRepository.GetByIdAsync(id);
    }

    /// <summary>
    ///     Gets a shipping option by PublicName
    /// </summary>
    /// <param name="publicName">Name of the shipping option</param>
    /// <returns>Shipping option</returns>
    public virtual async Task<PacketaShippingOption?> GetByPublicNameAsync(string publicName)
    {
        // If several options share a public name, which one is returned is not defined by this
        // query.
        return await _optionRepository.Table.FirstOrDefaultAsync(o => o.PublicName == publicName);
    }

    /// <summary>
    ///     Gets the ID of a PacketaShippingOption by its public name
    /// </summary>
    /// <param name="publicName">Public name of the shipping option</param>
    /// <returns>ID of the shipping option, or null if not found</returns>
    public virtual async Task<int?> GetIdByPublicNameAsync(string publicName)
    {
        // Projecting to int? makes a missing name come back as null rather than 0.
        return await _optionRepository.Table
            .Where(o => o.PublicName == publicName)
            .Select(o => (int?)o.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    ///     Gets a list of all pickup point shipping options
    /// </summary>
    /// <returns>List of pickup point shipping options</returns>
    public virtual async Task<IList<PacketaShippingOption>> GetAllPickupPointOptionsAsync()
    {
        // Only enabled pickup point options are listed, unlike GetAllAsync, which also returns
        // disabled ones.
        var pickupPoints = await _optionRepository.GetAllAsync(q =>
            q.Where(o => o.PickupPoint && o.Enabled).OrderBy(o => o.DisplayOrder));
        return pickupPoints;
    }

    /// <summary>
    ///     Inserts a shipping option
    /// </summary>
    /// <param name="option">Shipping option</param>
    public virtual async Task InsertAsync(PacketaShippingOption option)
    {
        await _optionRepository.InsertAsync(option);
    }

    /// <summary>
    ///     Updates a shipping option
    /// </summary>
    /// <param name="option">Shipping option</param>
    public virtual async Task UpdateAsync(PacketaShippingOption option)
    {
        await _optionRepository.UpdateAsync(option);
    }

    /// <summary>
    ///     Deletes a shipping option
    /// </summary>
    /// <param name="option">Shipping option</param>
    public virtual async Task DeleteAsync(PacketaShippingOption option)
    {
        await _optionRepository.DeleteAsync(option);
    }

    /// <summary>
    ///     Deletes all Nop ShippingMethod that could potentially be created by this plugin
    /// </summary>
    public async Task DeleteAllRelatedShippingMethodsAsync()
    {
        // Disabled options are included too, so methods created for them are also removed.
        var options = await GetAllAsync();
        var packetaNames = options.Select(x => x.PublicName).ToHashSet();

        // Methods are matched by exact name against the option public names, so a renamed shipping
        // method is not deleted.
        var methodsToDelete = (await _shippingService.GetAllShippingMethodsAsync())
            .Where(m => packetaNames.Contains(m.Name))
            .ToList();

        foreach (var method in methodsToDelete)
            await _shippingService.DeleteShippingMethodAsync(method);
    }

    /// <summary>
    ///     Gets all public names
    /// </summary>
    /// <returns>List of PublicNames</returns>
    public async Task<IList<string>> GetAllPublicNamesAsync()
    {
        var options = await GetAllAsync();

        var strings = options.Select(x => x.PublicName);
        return strings.ToList();
    }

    /// <summary>
    ///     Checks if a shipping option is a pickup point
    /// </summary>
    /// <param name="publicName">Public name of a shipping options to check</param>
    /// <returns>Bool if it is a pickup point</returns>
    public async Task<bool> IsPickupPointAsync(string publicName)
    {
        // Blank names return false without touching the database.
        if (string.IsNullOrWhiteSpace(publicName))
            return false;

        // Query the database for the shipping option with this public name and enabled
        return await _optionRepository.Table
            .Where(x => x.PublicName == publicName && x.Enabled)
            .Select(x => x.PickupPoint)
            .FirstOrDefaultAsync();
    }

   /// <summary>
   /// Determines whether public shipping method name is recognized as a Packeta shipping method (from internal option list)
   /// </summary>
   /// <param name="shippingMethodName">Public name selected in cart</param>
   /// <returns></returns>
   public async Task<bool> IsPacketaShippingMethodAsync(string shippingMethodName)
{
    // An empty or whitespace method name is never treated as a Packeta method.
    if (string.IsNullOrWhiteSpace(shippingMethodName))
        return false;

    // Fetch all PublicNames
    var options = await _optionRepository.Table
        .Where(x => x.Enabled)
        .Select(x => x.PublicName)
        .ToListAsync();

    // Check if any PublicName is contained in the provided method name
    return options.Any(name =>
        shippingMethodName.Contains(name, StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// Determines whether order's applied shipping method is recognized as a Packeta shipping method (from internal option list)
/// </summary>
/// <param name="orderId"></param>
/// <returns></returns>
public async Task<bool> IsPacketaShippingMethodByOrderIdAsync(int orderId)
{
    // Ids of zero or below are rejected before any lookup.
    if (orderId <= 0)
        return false;

    var order = await _orderService.GetOrderByIdAsync(orderId);
    if (order == null)
        return false;

    // The order's stored ShippingMethod text is matched against enabled option names, so disabling
    // an option changes the answer for past orders too.
    return await IsPacketaShippingMethodAsync(order.ShippingMethod);
}
}
