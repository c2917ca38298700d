/*
 * Builds a name for a duplicated item from the trimmed original, or from the default when the
 * original is blank. It appends " (copy)" only when the name does not already end that way.
 */
namespace Fendalia.Plugin.Shipping.PPL.Services.Helpers
{
    public static class NameHelper
    {
        public static string BuildCopyName(string? original, string defaultBase = "Option")
        {
            var baseName = string.IsNullOrWhiteSpace(original) ? defaultBase : original.Trim();

            if (!baseName.EndsWith(" (copy)", StringComparison.OrdinalIgnoreCase))
            {
                baseName += " (copy)";
            }

            return baseName;
        }
    }
}
