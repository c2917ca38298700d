// Replaces the Zboží.cz servers that part 023 calls by fixed addresses, under /zbozi: the category
// tree (GET www.zbozi.cz/static/categories.json, served from Data/zbozi-categories.json) and the
// server-side conversion of a placed order (POST /action/{establishmentId}/conversion/backend on
// www.zbozi.cz, and on sandbox.zbozi.cz under /zbozi/sandbox). A conversion is accepted when the
// establishment is one of Data/zbozi-shops.json, the body's "key" is that establishment's private
// key and it names the order ("orderId"). Every conversion received, accepted or not, is kept in
// memory and listed by GET /zbozi/conversions. The shop reaches it through its OutgoingHosts map.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Outside;

public class ZboziCz : IOutsideServer
{
    private readonly ConcurrentQueue<JsonObject> _received = new();

    public void Map(WebApplication app)
    {
        app.MapGet("/zbozi/static/categories.json", () =>
            Results.File(Program.DataFile("zbozi-categories.json"), "application/json; charset=utf-8"));
        app.MapPost("/zbozi/action/{establishmentId}/conversion/backend", (string establishmentId, HttpRequest request) =>
            Conversion(establishmentId, false, request));
        app.MapPost("/zbozi/sandbox/action/{establishmentId}/conversion/backend", (string establishmentId, HttpRequest request) =>
            Conversion(establishmentId, true, request));
        app.MapGet("/zbozi/conversions", () => Results.Content(new JsonArray(_received.Select(r => r.DeepClone()).ToArray()).ToJsonString(), "application/json"));
    }

    private async Task<IResult> Conversion(string establishmentId, bool sandbox, HttpRequest request)
    {
        var text = await new StreamReader(request.Body).ReadToEndAsync();
        JsonObject? body = null;
        try { body = JsonNode.Parse(text) as JsonObject; } catch (System.Text.Json.JsonException) { }

        var shops = JsonNode.Parse(File.ReadAllText(Program.DataFile("zbozi-shops.json")))!.AsArray();
        var shop = shops.FirstOrDefault(s => s!["establishmentId"]!.ToString() == establishmentId);
        var (status, message) =
            body == null ? (400, "The body is not a JSON object.")
            : shop == null ? (404, $"Establishment {establishmentId} is unknown.")
            : (string?)body["key"] != (string?)shop["privateKey"] ? (403, "The private key does not match the establishment.")
            : string.IsNullOrWhiteSpace(body["orderId"]?.ToString()) ? (400, "orderId is missing.")
            : (200, "OK");

        _received.Enqueue(new JsonObject
        {
            ["sandbox"] = sandbox,
            ["establishmentId"] = establishmentId,
            ["status"] = status,
            ["body"] = body?.DeepClone() ?? text
        });
        return Results.Json(new { status, statusMessage = message }, statusCode: status);
    }
}
