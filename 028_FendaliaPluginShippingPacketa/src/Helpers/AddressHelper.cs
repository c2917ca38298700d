using System.Text.RegularExpressions;

namespace Fendalia.Plugin.Shipping.Packeta.Helpers;

public static class AddressHelper
{
    /// <summary>
    /// Returns (street, house number). Null or whitespace input is returned unchanged with an empty
    /// number, and input with no trailing number gives an empty number.
    /// </summary>
    public static (string Street, string HouseNumber) SplitStreetAndNumber(string fullStreet)
    {
        if (string.IsNullOrWhiteSpace(fullStreet))
            return (fullStreet, string.Empty);

        // Hledá číslo orientační (s možným lomítkem a písmenem), které obvykle stojí na konci řetězce nebo před ním
        // Příklad: "Jiráskova 1067/14" -> Ulice: "Jiráskova", Číslo: "1067/14"
        // Příklad: "Mánesova 6a" -> Ulice: "Mánesova", Číslo: "6a"
        var regex = new Regex(@"^(.*?)(?:\s+(\d+[a-zA-Z]?(/\d+[a-zA-Z]?)?))?$");
        // The lazy first group lets the optional number group take the last token, so "Na Příkopě
        // 12" gives "Na Příkopě" and "12".
        var match = regex.Match(fullStreet.Trim());

        if (match.Success)
        {
            string street = match.Groups[1].Value.Trim();
            // Group 2 only succeeds when a trailing number was found; otherwise the whole trimmed
            // input ends up in the street.
            string houseNumber = match.Groups[2].Success ? match.Groups[2].Value.Trim() : string.Empty;
            return (street, houseNumber);
        }

        // The pattern can match any single line, so this is only reached for input it cannot
        // match.
        return (fullStreet.Trim(), string.Empty);
    }
}
