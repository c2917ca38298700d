/*
 * Splits a one-line street address into street name and house number by taking off a trailing
 * number token.
 */
using System;
using System.Text.RegularExpressions;

namespace Fendalia.Plugin.Shipping.DPD.Services.Helpers
{
    public static class AddressHelper
    {
        public static (string street, string number) SplitStreetAndNumber(string fullStreet)
        {
            if (string.IsNullOrWhiteSpace(fullStreet))
                return (fullStreet, string.Empty);

            // Group 1 takes text lazily and group 2 is an optional final token of digits, letter
            // and slash part: "Main Street 12a/3" gives ("Main Street", "12a/3"), while a lone
            // "10" has no space before it and stays the street.
            var regex = new Regex(@"^(.*?)(?:\s+(\d+[a-zA-Z]?(/\d+[a-zA-Z]?)?))?$");
            var match = regex.Match(fullStreet.Trim());

            if (match.Success)
            {
                var street = match.Groups[1].Value.Trim();
                var houseNumber = match.Groups[2].Success ? match.Groups[2].Value.Trim() : string.Empty;
                return (street, houseNumber);
            }

            return (fullStreet.Trim(), string.Empty);
        }
    }
}
