using Nop.Core.Domain.Orders;

namespace Fendalia.Nop.Shipping.Helpers
{
    /// <summary>
    /// Resolves the currency code to use on a carrier shipment.
    ///
    /// Rule:
    /// - the order's CustomerCurrencyCode is used; when it is empty, the default
    ///   currency code (CZK) is used instead.
    /// - shipments to a country other than the default country (CZ) that would be
    ///   in the default currency get the fallback currency (EUR) instead.
    /// </summary>
    public static class ShipmentCurrencyResolver
    {
        /// <summary>
        /// The default currency and country are compared exactly, so they must be passed already
        /// upper-case and trimmed.
        /// </summary>
        public static string Resolve(
            Order order,
            string targetCountryIso2,
            string defaultCurrencyCode = "CZK",
            string defaultCountryIso2 = "CZ",
            string fallbackCurrencyForNonDefaultCountry = "EUR")
        {
            // A missing order or an empty currency code is treated as the default currency.
            var carrierCurrency = string.IsNullOrWhiteSpace(order?.CustomerCurrencyCode)
                ? defaultCurrencyCode
                : order.CustomerCurrencyCode.Trim().ToUpperInvariant();

            // An empty target country counts as the default country, so the default currency is
            // kept.
            var customerCountryIso = string.IsNullOrWhiteSpace(targetCountryIso2)
                ? defaultCountryIso2
                : targetCountryIso2.Trim().ToUpperInvariant();

            // The default currency can't be used abroad, so it is switched to the fallback; CZK to
            // SK becomes EUR. Other currencies are kept, so USD to SK stays USD.
            if (customerCountryIso != defaultCountryIso2
                && carrierCurrency == defaultCurrencyCode)
            {
                return fallbackCurrencyForNonDefaultCountry;
            }

            return carrierCurrency;
        }
    }
}
