/*
 * Splits a free-text street line into street name and house number. A trailing token after
 * whitespace, such as "12", "12a" or "12/3b", becomes the number; input with no such tail keeps an
 * empty number.
 */
using System.Text.RegularExpressions;

namespace Fendalia.Plugin.Shipping.PPL.Services.Helpers;

public static class AddressHelper
{
    public static (string Street, string StreetNumber) SplitStreetAndNumber(string? fullStreet)
    {
        if (string.IsNullOrWhiteSpace(fullStreet))
            return (fullStreet, string.Empty);

        // The lazy first group gives up the tail to the optional number group, so "Main St 12/3b"
        // yields ("Main St", "12/3b").
        var regex = new Regex(@"^(.*?)(?:\s+(\d+[a-zA-Z]?(/\d+[a-zA-Z]?)?))?$");
        var match = regex.Match(fullStreet.Trim());

        if (match.Success)
        {
            var street = match.Groups[1].Value.Trim();
            var number = match.Groups[2].Success ? match.Groups[2].Value.Trim() : string.Empty;
            return (street, number);
        }

        return (fullStreet.Trim(), string.Empty);
    }
}
