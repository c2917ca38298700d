using Nop.Core.Domain.Orders;

namespace Fendalia.Nop.Shipping.Services.Interfaces
{
    /// <summary>
    /// Converts shipment amounts from the universal CZK unit to a target ISO 4217 currency code.
    /// </summary>
    public interface IShippingCurrencyService
    {
        /// <summary>
        /// Converts an amount expressed in CZK to the target currency.
        /// </summary>
        /// <param name="amountCzk">Amount in CZK.</param>
        /// <param name="targetCurrencyCode">Target ISO 4217 currency code (e.g. "EUR").</param>
        /// <returns>Converted amount.</returns>
        Task<decimal> ConvertFromCzkAsync(decimal amountCzk, string targetCurrencyCode);

        /// <summary>
        /// The amount is given in the primary store currency and converted into the order's own
        /// currency. This is a separate step from the CZK-based conversion above.
        /// </summary>
        Task<decimal> ConvertOrderAmountToOrderCurrency(Order order,decimal amountPrimaryCurrency);
    }
}
