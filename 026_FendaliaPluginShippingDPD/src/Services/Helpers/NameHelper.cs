/*
 * Builds a duplicate's name by appending " (copy)" unless it is already there in any letter case,
 * so copying a copy adds nothing; blank input becomes "Option (copy)".
 */
using System;

namespace Fendalia.Plugin.Shipping.DPD.Services.Helpers
{
    public static class NameHelper
    {
        public static string BuildCopyName(string original)
        {
            var baseName = string.IsNullOrWhiteSpace(original) ? "Option" : original.Trim();
            if (!baseName.EndsWith(" (copy)", StringComparison.OrdinalIgnoreCase))
                baseName = baseName + " (copy)";
            return baseName;
        }
    }
}
