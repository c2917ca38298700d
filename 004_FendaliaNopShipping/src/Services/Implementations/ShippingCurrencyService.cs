/*
 * Converts shipping amounts into a target currency through the store's currency service and rounds
 * the result by that currency's rules. One path starts from a CZK amount and a currency code. The
 * other converts a primary-currency amount with the rate stored on an order. When a target is
 * missing, both fall back to the unconverted or unrounded amount instead of throwing.
 */
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Fendalia.Nop.Shipping.Services.Interfaces;

namespace Fendalia.Nop.Shipping.Services.Implementations;

public class ShippingCurrencyService : IShippingCurrencyService
{
    private readonly ICurrencyService _currencyService;
    private readonly IPriceFormatter _priceFormatter;
    private readonly IPriceCalculationService _priceCalculationService;

    public ShippingCurrencyService(ICurrencyService currencyService, IPriceFormatter priceFormatter, IPriceCalculationService priceCalculationService)
    {
        _currencyService = currencyService;
        _priceFormatter = priceFormatter;
        _priceCalculationService = priceCalculationService;
    }

    public async Task<decimal> ConvertFromCzkAsync(decimal amountCzk, string targetCurrencyCode)
    {
        // A blank code or CZK itself means no conversion, so ConvertFromCzkAsync(100, "czk")
        // returns 100 because the comparison ignores case.
        if (string.IsNullOrWhiteSpace(targetCurrencyCode) ||
            targetCurrencyCode.Equals("CZK", StringComparison.OrdinalIgnoreCase))
            return amountCzk;

        var target = await _currencyService.GetCurrencyByCodeAsync(targetCurrencyCode.Trim());
        // An unknown currency code also returns the CZK amount unchanged instead of failing.
        if (target == null)
            return amountCzk;

        // The CZK currency record is looked up on every call to serve as the conversion source.
        var converted = await _currencyService.ConvertCurrencyAsync(amountCzk, await _currencyService.GetCurrencyByCodeAsync("CZK"), target);
        // Zaokrouhlení bez formátování (nechceme tisící oddělovače v pozadí)
        converted = await _priceCalculationService.RoundPriceAsync(converted, target);
        return converted;
    }

    public async Task<decimal> ConvertOrderAmountToOrderCurrency(Order order, decimal amountPrimaryCurrency)
    {
        if (order == null)
            return amountPrimaryCurrency;

        // This uses the exchange rate captured on the order, not the currency's current rate.
        var converted = _currencyService.ConvertCurrency(amountPrimaryCurrency, order.CurrencyRate);

        // Zaokrouhlení podle cílové měny objednávky
        var customerCurrency = await _currencyService.GetCurrencyByCodeAsync(order.CustomerCurrencyCode);
        // Without a matching currency record, the converted value is returned unrounded.
        if (customerCurrency == null)
            return converted;
        converted = await _priceCalculationService.RoundPriceAsync(converted, customerCurrency);
        return converted;
    }
}
