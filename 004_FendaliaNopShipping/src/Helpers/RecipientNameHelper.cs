/*
 * Picks a recipient name: the joined first and last name if IsValidName accepts it. Otherwise it
 * takes the address company, then the store company name, then the store name, each trimmed. The
 * last fallback is the literal "Recipient".
 */
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Stores;

namespace Fendalia.Nop.Shipping.Helpers
{
    public static class RecipientNameHelper
    {
        public static string ResolveRecipientName(
            string firstName,
            string lastName,
            Address address,
            Store store)
        {
            var personName = $"{firstName} {lastName}".Trim();

            if (IsValidName(personName))
                return personName;

            if (!string.IsNullOrWhiteSpace(address?.Company))
                return address.Company.Trim();

            if (!string.IsNullOrWhiteSpace(store?.CompanyName))
                return store.CompanyName.Trim();

            if (!string.IsNullOrWhiteSpace(store?.Name))
                return store.Name.Trim();

            return "Recipient";
        }

        /// <summary>
        /// Accepts text of three or more characters that contains a space, so "A B" passes. A lone
        /// first name such as "Ann", with the trailing space already trimmed away, falls through to
        /// the company fallbacks.
        /// </summary>
        private static bool IsValidName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // primitivní pravidlo: aspoň 2 slova
            return value.Length >= 3 && value.Contains(' ');
        }
    }
}
