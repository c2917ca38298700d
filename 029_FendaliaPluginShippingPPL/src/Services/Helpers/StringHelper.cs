namespace Fendalia.Plugin.Shipping.PPL.Services.Helpers;

public static class StringHelper
{
    /// <summary>
    /// Truncates a string to a maximum length, adding "truncated" indicator if shortened
    /// </summary>
    public static string Truncate(string? value, int maxLength)
    {
        // Null or empty input is returned unchanged, so this can return null despite the
        // non-nullable return type.
        if (string.IsNullOrEmpty(value))
            return value!;

        // The suffix is added after the cut, so the result can be longer than maxLength.
        if (value.Length > maxLength)
            return value[..maxLength] + "...(truncated)";

        return value;
    }
}
