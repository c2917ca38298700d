/*
 * Joins the two house-number parts with a slash when both are present, so 619 and 4 give "619/4";
 * a lone part is returned as is.
 */
namespace Fendalia.Plugin.Misc.Ares.Services.Helpers;
internal static class HouseNumberHelper
{

    internal static string? ComposeHouseNumber(int? domovni, int? orientacni)
    {
        if (domovni is null && orientacni is null) return null;
        if (domovni is not null && orientacni is not null) return $"{domovni}/{orientacni}";
        return (domovni?.ToString() ?? orientacni?.ToString());
    }

}
