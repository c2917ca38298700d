namespace Fendalia.Plugin.Shipping.DPD.Services.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Truncates a string value if it exceeds the maximum length
        /// </summary>
        /// <param name="value">The string to truncate</param>
        /// <param name="maxLength">Maximum allowed length</param>
        /// <returns>Truncated string with indicator if needed</returns>
        public static string? Truncate(string? value, int maxLength)
        {
            // Null and empty strings are returned as given.
            if (string.IsNullOrEmpty(value))
                return value;

            // The marker is added after cutting, so results can exceed maxLength by its 14
            // characters.
            if (value.Length > maxLength)
                return value.Substring(0, maxLength) + "...(truncated)";

            return value;
        }
    }
}
