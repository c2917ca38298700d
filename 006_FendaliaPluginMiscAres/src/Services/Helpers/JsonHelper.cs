/*
 * Deserializes a register response into AresSimpleRoot with case-insensitive names; any parse
 * failure returns null, which GetByIcoAsync treats as not found.
 */
using Fendalia.Plugin.Misc.Ares.Api.DTOs;
using System.Text.Json;

namespace Fendalia.Plugin.Misc.Ares.Services.Helpers;
internal static class JsonHelper
{
    internal static AresSimpleRoot? Parse(string json)
    {
        try
        {
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<AresSimpleRoot>(json, opts);
        }
        catch { return null; }
    }
}
