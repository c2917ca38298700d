using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Localization;
using Nop.Services.Shipping;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Helpers;

public static class AddressHelper
{
    /// <summary>
    /// Splits a street string into street name and house number using the rule:
    /// optional text followed by a space then numeric run,
    /// optionally followed by a letter and an optional slash with another number.
    /// </summary>
    public static (string StreetName, string HouseNumber) SplitStreetAndNumber(string fullStreet)
    {
        // Null or whitespace input is returned as it is, with an empty house number.
        if (string.IsNullOrWhiteSpace(fullStreet))
            return (fullStreet, string.Empty);

        // The lazy street part leaves the last space-separated number token, if any, to the house
        // group. For example "Main St 12a/3" splits into "Main St" and "12a/3"; "Main St" gives an
        // empty number.
        var regex = new Regex(@"^(.*?)(?:\s+(\d+[a-zA-Z]?(/\d+[a-zA-Z]?)?))?$");
        var match = regex.Match(fullStreet.Trim());

        if (match.Success)
        {
            var streetName = match.Groups[1].Value.Trim();
            var houseNumber = match.Groups[2].Success ? match.Groups[2].Value.Trim() : string.Empty;
            return (streetName, houseNumber);
        }

        return (fullStreet.Trim(), string.Empty);
    }
}
