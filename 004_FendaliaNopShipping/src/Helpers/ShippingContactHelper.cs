/*
 * Builds an order's shipping contact from its shipping, pickup and billing addresses, loaded in
 * that order. For each of first name, last name, phone and email it takes the first non-blank
 * trimmed value, and the customer's own field is the last fallback. Each field is chosen on its
 * own, so the name and phone can come from different addresses. Fields found nowhere come back as
 * empty strings.
 */
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Services.Common;

using Fendalia.Nop.Shipping.Presentation.Models;

namespace Fendalia.Nop.Shipping.Helpers
{
    public static class ShippingContactHelper
    {
        public static async Task<ShippingContactModel> ResolveAsync(
            Order order,
            Customer customer,
            IAddressService addressService)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            var addresses = new List<Address>(3);

            // Null ids are skipped. Whatever GetAddressByIdAsync returns, null included, is added
            // to the list, and the a?. selectors below tolerate null entries.
            async Task Add(int? id)
            {
                if (!id.HasValue)
                    return;

                var address = await addressService.GetAddressByIdAsync(id.Value);
                addresses.Add(address);
            }

            await Add(order.ShippingAddressId);
            await Add(order.PickupAddressId);
            await Add(order.BillingAddressId);

            // Example: a shipping-address FirstName of "  " and a billing FirstName of " Ann "
            // give "Ann", because blank values normalize to null and are passed over.
            var firstName = FirstNonEmpty(
                addresses.Select(a => a?.FirstName)
                    .Append(customer?.FirstName));

            var lastName = FirstNonEmpty(
                addresses.Select(a => a?.LastName)
                    .Append(customer?.LastName));

            var phone = FirstNonEmpty(
                addresses.Select(a => a?.PhoneNumber)
                    .Append(customer?.Phone));

            var email = FirstNonEmpty(
                addresses.Select(a => a?.Email)
                    .Append(customer?.Email));

            return new ShippingContactModel
            {
                FirstName = firstName ?? "",
                LastName = lastName ?? "",
                Phone = phone ?? "",
                Email = email ?? ""
            };
        }

        private static string? FirstNonEmpty(
            IEnumerable<string?> values)
        {
            foreach (var value in values)
            {
                var normalized = Normalize(value);
                if (normalized != null)
                    return normalized;
            }

            return null;
        }

        private static string? Normalize(string? value)
            => string.IsNullOrWhiteSpace(value)
                ? null
                : value.Trim();
    }
}
