// Replaces the address and company suggest API that parts 005 and 007 call for their storefront
// scripts: POST {base}/api/address/suggest and {base}/api/company/suggest with a bearer token and
// {query, limit}, answering the entries of Data/suggest.json whose text holds every word of the
// query (case and accents ignored), at most limit of them.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace Outside;

public class SuggestApi : IOutsideServer
{
    public record SuggestRequest(string? Query, int Limit);

    private static string Fold(string? text) =>
        new string((text ?? string.Empty).Normalize(NormalizationForm.FormD)
            .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();

    private static IResult Suggest(HttpRequest request, SuggestRequest body, string list, Func<JsonNode, string> text)
    {
        var data = JsonNode.Parse(File.ReadAllText(Program.DataFile("suggest.json")))!;
        if (request.Headers.Authorization.ToString() != $"Bearer {data["token"]}")
            return Results.Unauthorized();
        var words = Fold(body.Query).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var found = data[list]!.AsArray()
            .Where(entry => words.Length > 0 && words.All(word => Fold(text(entry!)).Contains(word)))
            .Take(body.Limit > 0 ? body.Limit : 10)
            .Select(entry => entry!.DeepClone())
            .ToArray();
        return Results.Content(new JsonArray(found).ToJsonString(), "application/json");
    }

    public void Map(WebApplication app)
    {
        app.MapPost("/suggest/api/address/suggest", (HttpRequest request, SuggestRequest body) =>
            Suggest(request, body, "addresses", entry => $"{entry["fullAddress"]}"));
        app.MapPost("/suggest/api/company/suggest", (HttpRequest request, SuggestRequest body) =>
            Suggest(request, body, "companies", entry => $"{entry["name"]} {entry["ico"]}"));
    }
}
