// Replaces the ERP's own API ("MS5") that part 035 calls at DataSynchronizationSettings.MS5ApiUrl
// (point it at http://127.0.0.1:5100/erp/api/MS5Api): each call sends the Authorization header
// "Basic <token>", and a token listed in Data/erp.json (the one the part's code sends) is let in.
// GET {base}/TestConnection answers the agenda's connection test. POST {base}/{endpoint} takes the
// shop's order list: each order with a customer and items whose quantities are positive is taken
// (an ERP order number is given once per shop order), the others are refused with the reason; the
// answer is the list with the ERP's number and status. The orders are kept in memory, and
// GET {base}/{endpoint} reads back what was posted there. POST {base}/GetImageById answers the
// image kept as Data/erp-images/{ImageId}.{extension} (an empty list for an unknown id); its
// FileExtension carries the image's MIME type, which 035 stores as the category picture's type.
using System.Text.Json.Nodes;

namespace Outside;

public class Erp : IOutsideServer
{
    private const string Base = "/erp/api/MS5Api";

    private readonly object _lock = new();
    private readonly Dictionary<string, List<JsonObject>> _received = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _orderNumbers = new();

    private static JsonNode Data() => JsonNode.Parse(File.ReadAllText(Program.DataFile("erp.json")))!;

    private static bool Authorized(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Basic ") && Data()["authorization"]!.AsArray().Any(token => (string?)token == header["Basic ".Length..].Trim());
    }

    public void Map(WebApplication app)
    {
        app.MapGet(Base + "/TestConnection", (HttpRequest request) =>
        {
            if (!Authorized(request))
                return Results.Unauthorized();
            var data = Data();
            return Results.Json(new JsonObject { ["Connected"] = "true", ["agendaName"] = (string?)data["agendaName"], ["oLAPName"] = (string?)data["olapName"] });
        });

        app.MapPost(Base + "/GetImageById", async (HttpRequest request) =>
        {
            if (!Authorized(request))
                return Results.Unauthorized();
            var id = (await JsonNode.ParseAsync(request.Body))?["ImageId"]?.ToString();
            var file = Directory.GetFiles(Program.DataFile("erp-images")).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == id);
            if (file == null)
                return Results.Json(new JsonArray());
            return Results.Json(new[]
            {
                new { FileID = id, FileImage = File.ReadAllBytes(file), FileName = id, FileExtension = "image/" + Path.GetExtension(file).TrimStart('.') }
            });
        });

        app.MapPost(Base + "/{endpoint}", async (string endpoint, HttpRequest request) =>
        {
            if (!Authorized(request))
                return Results.Unauthorized();
            if (await JsonNode.ParseAsync(request.Body) is not JsonArray orders)
                return Results.BadRequest(new { message = "The body must be a list of orders." });

            var prefix = (string?)Data()["orderNumberPrefix"];
            var answer = new JsonArray();
            lock (_lock)
            {
                var kept = _received.TryGetValue(endpoint, out var list) ? list : _received[endpoint] = new List<JsonObject>();
                foreach (var order in orders.OfType<JsonObject>())
                {
                    kept.Add((JsonObject)order.DeepClone());
                    var reply = (JsonObject)order.DeepClone();
                    var error = Refusal(order);
                    if (error == null)
                    {
                        var shopOrder = order["OrderID"]?.ToString() ?? "";
                        if (!_orderNumbers.TryGetValue(shopOrder, out var number))
                            _orderNumbers[shopOrder] = number = $"{prefix}-{DateTime.UtcNow:yyyy}-{_orderNumbers.Count + 1:000000}";
                        reply["OrderExternalID"] = number;
                        reply["Status"] = "Success";
                        reply["ErrorMessage"] = null;
                    }
                    else
                    {
                        reply["Status"] = "Error";
                        reply["ErrorMessage"] = error;
                    }
                    answer.Add(reply);
                }
            }
            return Results.Json(answer);
        });

        app.MapGet(Base + "/{endpoint}", (string endpoint, HttpRequest request) =>
        {
            if (!Authorized(request))
                return Results.Unauthorized();
            lock (_lock)
                return Results.Json(new JsonArray((_received.TryGetValue(endpoint, out var list) ? list : new List<JsonObject>())
                    .Select(order => (JsonNode)order.DeepClone()).ToArray()));
        });
    }

    /// <summary>
    /// Why the ERP refuses an order, or null when it takes it.
    /// </summary>
    private static string? Refusal(JsonObject order)
    {
        if (string.IsNullOrWhiteSpace(order["CustomerID"]?.ToString()))
            return "The order has no customer.";
        if (order["OrderItems"] is not JsonArray items || items.Count == 0)
            return "The order has no items.";
        foreach (var item in items.OfType<JsonObject>())
            if (!decimal.TryParse(item["Quantity"]?.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var quantity) || quantity <= 0)
                return $"Item {item["Name"]} has no quantity.";
        return null;
    }
}
