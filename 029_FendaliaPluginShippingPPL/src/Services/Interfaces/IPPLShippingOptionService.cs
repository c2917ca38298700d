using Fendalia.Plugin.Shipping.PPL.Core.Domain;

namespace Fendalia.Plugin.Shipping.PPL.Services.Interfaces;

/// <summary>
/// Data access for PPL shipping options, looked up by id or by public name.
/// </summary>
public interface IPPLShippingOptionService
{
    Task<IList<PPLShippingOption>> GetAllAsync();

    Task<PPLShippingOption> GetByIdAsync(int id);

    /// <summary>
    /// Checkout and orders refer to options by public name, so lookups by that name are expected to
    /// match a single option.
    /// </summary>
    Task<PPLShippingOption> GetByPublicNameAsync(string publicName);

    /// <summary>
    /// Returns null in place of an id when the lookup yields no id.
    /// </summary>
    Task<int?> GetIdByPublicNameAsync(string publicName);

    Task InsertAsync(PPLShippingOption option);

    Task UpdateAsync(PPLShippingOption option);

    Task DeleteAsync(PPLShippingOption option);

    /// <summary>
    /// Decides by public name whether an option is a pickup point.
    /// </summary>
    Task<bool> IsPickupPointAsync(string publicName);
    /// <summary>
    /// Returns just the names, for checks that need no full entities.
    /// </summary>
    Task<IList<string>> GetAllPublicNamesAsync();

    /// <summary>
    /// Determines whether the given shipping method name
    /// belongs to a PPL shipping provider.
    /// </summary>
    /// <param name="shippingMethodName">
    /// The shipping method name (usually stored on order shipment or checkout data).
    /// </param>
    /// <returns>
    /// True if the shipping method is handled by PPL; otherwise false.
    /// </returns>
    Task<bool> IsPPLShippingMethodAsync(string shippingMethodName);


    /// <summary>
    /// Same question as the method above, but starting from a nop order id.
    /// </summary>
    Task<bool> IsPPLShippingMethodByOrderIdAsync(int orderId);

    /// <summary>
    /// Retrieves all PPL shipping options
    /// that are configured as Pickup Points.
    /// </summary>
    /// <returns>
    /// A list of all PPL shipping options that represent Pickup Points.
    /// </returns>
    Task<IList<PPLShippingOption>> GetAllPickupPointOptionsAsync();
}
