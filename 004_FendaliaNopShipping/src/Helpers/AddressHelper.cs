using System.Text.RegularExpressions;

namespace Fendalia.Nop.Shipping.Helpers
{
    /// <summary>
    /// Provides address parsing helper methods for the Fendalia shipping plugins.
    /// </summary>
    public static class AddressHelper
    {
        /// <summary>
        /// Splits a full street value into separate street and number parts.
        /// Expected input format: &lt;street&gt; &lt;number&gt;.
        /// Examples: "Testovací 20/3", "Testovací 20".
        /// </summary>
        public static (string Street, string Number) SplitStreetAndNumber(string fullStreet)
        {
            // Null, empty and whitespace input is returned unchanged (not trimmed), with an empty
            // number.
            if (string.IsNullOrWhiteSpace(fullStreet))
            {
                return (fullStreet, string.Empty);
            }
            // The lazy street group gives way to an optional trailing number such as "20", "20a"
            // or "20/3b". "Testovací 20/3" becomes ("Testovací", "20/3"). A value with no trailing
            // number goes entirely into the street.
            var pattern = @"^(.*?)(?:\s+(\d+[a-zA-Z]?(/\d+[a-zA-Z]?)?))?$";
            var regex = new Regex(pattern);
            var match = regex.Match(fullStreet.Trim());
            if (match.Success)
            {
                var streetPart = match.Groups[1].Value.Trim();
                var numberPart = match.Groups[2].Success ? match.Groups[2].Value.Trim() : string.Empty;
                return (streetPart, numberPart);
            }
            // This line is not reached in practice, because every part of the pattern is optional
            // and so the match always succeeds.
            return (fullStreet.Trim(), string.Empty);
        }
    }
}
