using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Fendalia.Nop.Shipping.Presentation.Models;
using Nop.Core.Domain.Customers;

namespace Fendalia.Plugin.Shipping.PPL.Services.Interfaces;

/// <summary>
/// Checkout‑facing service contract.
/// Used by checkout controller and shipping method view component.
/// </summary>
public interface IPPLCheckoutService
{
    /// <summary>
    /// Saves the selected PPL pickup point for the customer during checkout.
    /// </summary>
    /// <param name="customer">Current customer.</param>
    /// <param name="model">Selected pickup point model.</param>
    /// <returns>The result of saving the pickup point.</returns>
    Task<PplCheckoutResult> SavePickupPointAsync(Customer customer, PPLPickupPointModel model);

    /// <summary>
    /// Saves the customer's shipping address as a pickup point entry.
    /// </summary>
    /// <param name="customer">Current customer.</param>
    /// <returns>The result of saving the shipping address.</returns>
    Task<PplCheckoutResult> SaveShippingAddressAsPickupPointAsync(Customer customer);

    /// <summary>
    /// Returns PPL option types for the checkout shipping method view.
    /// Used by ShippingMethodViewComponent.
    /// </summary>
    Task<IDictionary<string, OptionTypeInfo>> GetPplOptionTypesAsync();
}
