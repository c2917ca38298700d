// Replaces DPD CZ's GeoAPI (under /dpd/geoapi/v1, where DPDSettings.GeoApiURL points) and its
// public parcel-shop lookup (GET /dpd/pickup/api/GetParcelShopById?id=, reached through the
// shop's OutgoingHosts map). Every GeoAPI call needs the x-api-key of a customer in
// Data/dpd.json: the customer's pickup addresses, /me, shipments (numbered, with parcel numbers),
// PDF labels of one or many parcels, tracking with the events that happened to a shipment here,
// and courier pickup orders (create, cancel). Parcel shops (name and address) come from the same
// data file. Shipments and pickup orders live in memory.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace Outside;

public class Dpd : IOutsideServer
{
    private const string GeoApi = "/dpd/geoapi/v1";

    private record Event(DateTimeOffset CreatedAt, string StatusCode, string Description);

    private class Shipment
    {
        public long Id;
        public string Dsw = "";
        public string ParcelNumber = "";
        public JsonObject Request = new();
        public bool Printed;
        public List<Event> Events = new();
    }

    private class PickupOrder
    {
        public long Id;
        public string Dsw = "";
        public bool Cancelled;
    }

    private readonly object _lock = new();
    private readonly List<Shipment> _shipments = new();
    private readonly List<PickupOrder> _pickupOrders = new();
    private long _nextShipmentId = 7000001;
    private long _nextParcelNumber = 13800000000001;
    private long _nextPickupOrderId = 500001;

    private static JsonNode Data() => JsonNode.Parse(File.ReadAllText(Program.DataFile("dpd.json")))!;

    private static IResult Error(int status, string code, string message) =>
        Results.Json(new { code, message, description = (string?)null }, statusCode: status);

    /// <summary>
    /// The customer that the request's x-api-key belongs to, or null.
    /// </summary>
    private static JsonNode? Customer(HttpRequest request)
    {
        var key = request.Headers["x-api-key"].ToString();
        return string.IsNullOrEmpty(key)
            ? null
            : Data()["customers"]!.AsArray().FirstOrDefault(c => (string?)c!["apiKey"] == key);
    }

    private static IResult Json(JsonNode node) => Results.Content(node.ToJsonString(), "application/json");

    private static void AddEvent(Shipment shipment, string code, string description) =>
        shipment.Events.Add(new Event(DateTimeOffset.UtcNow, code, description));

    public void Map(WebApplication app)
    {
        var geo = app.MapGroup(GeoApi).AddEndpointFilter(async (context, next) =>
        {
            var customer = Customer(context.HttpContext.Request);
            if (customer == null)
                return Error(401, "UNAUTHORIZED", "Missing or unknown x-api-key.");
            context.HttpContext.Items["dsw"] = (string)customer["dsw"]!;
            context.HttpContext.Items["customer"] = customer;
            return await next(context);
        });

        geo.MapGet("/me", (HttpContext http) => Json(new JsonObject { ["dsw"] = (string)http.Items["dsw"]! }));

        geo.MapGet("/customers/{dsw}/addresses", (HttpContext http, string dsw) =>
            dsw != (string)http.Items["dsw"]!
                ? Error(403, "FORBIDDEN", $"The API key does not belong to customer {dsw}.")
                : Json(((JsonNode)http.Items["customer"]!)["addresses"]!.DeepClone()));

        geo.MapPost("/shipments", (HttpContext http, JsonArray body) => CreateShipments((string)http.Items["dsw"]!, body));

        geo.MapPost("/parcels/{parcelNumber}/labels", (HttpContext http, string parcelNumber, JsonObject body) =>
        {
            if (!string.Equals((string?)body["format"], "PDF", StringComparison.OrdinalIgnoreCase))
                return Error(400, "VALIDATION_ERROR", "Only the PDF format is supported.");
            var a6 = string.Equals((string?)body["paperSize"]?["format"], "A6", StringComparison.OrdinalIgnoreCase);
            return Labels((string)http.Items["dsw"]!, [parcelNumber], a6, rows: 1, startRow: 1, copies: 1);
        });

        geo.MapPost("/parcels/labels", (HttpContext http, JsonObject body) =>
        {
            if (!string.Equals((string?)body["printType"], "PDF", StringComparison.OrdinalIgnoreCase))
                return Error(400, "VALIDATION_ERROR", "Only the PDF print type is supported.");
            var numbers = body["parcelNumbers"]?.AsArray().Select(n => (string)n!).ToList() ?? [];
            if (numbers.Count == 0)
                return Error(400, "VALIDATION_ERROR", "parcelNumbers is empty.");
            var properties = body["printProperties"] as JsonObject ?? new JsonObject();
            int? Number(string name) => (int?)properties.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
            var pageSize = properties.FirstOrDefault(p => string.Equals(p.Key, "PageSize", StringComparison.OrdinalIgnoreCase)).Value?.ToString();
            var a6 = string.Equals(pageSize, "A6", StringComparison.OrdinalIgnoreCase);
            return Labels((string)http.Items["dsw"]!, numbers, a6, Math.Max(Number("Rows") ?? 1, 1), Math.Max(Number("StartRow") ?? 1, 1), Math.Max(Number("Copies") ?? 1, 1));
        });

        geo.MapGet("/parcels/id-{shipmentId}/tracking", (HttpContext http, long shipmentId) =>
        {
            lock (_lock)
            {
                var shipment = _shipments.FirstOrDefault(s => s.Id == shipmentId && s.Dsw == (string)http.Items["dsw"]!);
                return shipment == null ? Error(404, "NOT_FOUND", $"Shipment {shipmentId} not found.") : Json(Tracking(shipment));
            }
        });

        geo.MapPost("/pickup-orders", (HttpContext http, JsonArray body) => CreatePickupOrders((JsonNode)http.Items["customer"]!, body));

        geo.MapDelete("/pickup-orders/{id}", (HttpContext http, long id) =>
        {
            lock (_lock)
            {
                var order = _pickupOrders.FirstOrDefault(o => o.Id == id && o.Dsw == (string)http.Items["dsw"]!);
                if (order == null)
                    return Error(404, "NOT_FOUND", $"Pickup order {id} not found.");
                if (order.Cancelled)
                    return Error(409, "ALREADY_CANCELLED", $"Pickup order {id} is already cancelled.");
                order.Cancelled = true;
                return Json(new JsonObject { ["pickupId"] = id });
            }
        });

        app.MapGet("/dpd/pickup/api/GetParcelShopById", (string? id) =>
            Data()["parcelShops"]!.AsArray().FirstOrDefault(s => (string?)s!["id"] == id) is { } shop
                ? Json(new JsonObject { ["data"] = shop.DeepClone() })
                : Results.NotFound());
    }

    private IResult CreateShipments(string dsw, JsonArray body)
    {
        var shops = Data()["parcelShops"]!.AsArray();
        var created = new JsonArray();
        lock (_lock)
        {
            foreach (var item in body)
            {
                var request = item as JsonObject;
                if (request == null)
                    return Error(400, "VALIDATION_ERROR", "A shipment must be an object.");
                if ((string?)request["customer"]?["dsw"] != dsw)
                    return Error(403, "FORBIDDEN", "customer.dsw does not match the API key.");
                var address = request["receiver"]?["address"];
                foreach (var field in new[] { "street", "postalCode", "city" })
                    if (string.IsNullOrWhiteSpace((string?)address?[field]))
                        return Error(400, "VALIDATION_ERROR", $"receiver.address.{field} is required.");
                if (((string?)address!["country"]?["isoAlpha3"])?.Length != 3)
                    return Error(400, "VALIDATION_ERROR", "receiver.address.country.isoAlpha3 must be a three-letter code.");
                var parcels = request["parcels"]?.AsArray();
                if (parcels == null || parcels.Count == 0)
                    return Error(400, "VALIDATION_ERROR", "parcels is empty.");
                if (parcels.Any(p => (int?)p!["weightGrams"] is not (> 0 and <= 31500)))
                    return Error(400, "VALIDATION_ERROR", "parcels[].weightGrams must be between 1 and 31500.");
                var pickupPoint = (string?)request["services"]?["pickupPoint"];
                if (pickupPoint != null && shops.All(s => (string?)s!["id"] != pickupPoint))
                    return Error(400, "VALIDATION_ERROR", $"Unknown pickup point {pickupPoint}.");
                var cod = request["services"]?["cashOnDelivery"];
                if (cod != null && ((int?)cod["amountCents"] is not > 0 || string.IsNullOrWhiteSpace((string?)cod["currency"])))
                    return Error(400, "VALIDATION_ERROR", "cashOnDelivery needs a positive amountCents and a currency.");

                // Only the first parcel is kept: the shop sends one parcel per shipment.
                var shipment = new Shipment { Id = _nextShipmentId++, Dsw = dsw, ParcelNumber = (_nextParcelNumber++).ToString(CultureInfo.InvariantCulture), Request = (JsonObject)request.DeepClone() };
                AddEvent(shipment, "01", "Shipment data received by DPD");
                _shipments.Add(shipment);
                created.Add(new JsonObject
                {
                    ["id"] = shipment.Id,
                    ["parcels"] = new JsonArray(new JsonObject { ["parcelNumbers"] = new JsonObject { ["main"] = shipment.ParcelNumber } })
                });
            }
        }
        return Json(created);
    }

    private static JsonObject Tracking(Shipment shipment) => new()
    {
        ["parcelInfo"] = new JsonObject { ["parcelNumber"] = shipment.ParcelNumber },
        ["parcelEvents"] = new JsonArray(shipment.Events.Select(e => (JsonNode)new JsonObject
        {
            ["createdAt"] = e.CreatedAt.ToString("O"),
            ["status"] = new JsonObject { ["description"] = e.Description, ["statusCode"] = e.StatusCode }
        }).ToArray())
    };

    private IResult Labels(string dsw, IList<string> parcelNumbers, bool a6, int rows, int startRow, int copies)
    {
        lock (_lock)
        {
            var shipments = new List<Shipment>();
            foreach (var number in parcelNumbers)
            {
                var shipment = _shipments.FirstOrDefault(s => s.ParcelNumber == number && s.Dsw == dsw);
                if (shipment == null)
                    return Error(404, "NOT_FOUND", $"Parcel {number} not found.");
                shipments.Add(shipment);
            }
            foreach (var shipment in shipments.Where(s => !s.Printed))
            {
                shipment.Printed = true;
                AddEvent(shipment, "02", "Label printed");
            }
            var labels = shipments.SelectMany(s => Enumerable.Repeat(LabelLines(s), a6 ? copies : 1)).ToList();
            return Results.File(LabelsPdf(labels, a6, a6 ? 1 : rows, a6 ? 1 : Math.Min(startRow, rows)), "application/pdf");
        }
    }

    /// <summary>
    /// The label is drawn as these plain text lines in a frame, with no barcode, whereas a real DPD
    /// label carries the parcel number as a barcode.
    /// </summary>
    private static List<string> LabelLines(Shipment shipment)
    {
        var r = shipment.Request;
        string Party(JsonNode? party) => $"{party?["info"]?["name1"]}";
        string Address(JsonNode? party) =>
            $"{$"{party?["address"]?["street"]} {party?["address"]?["houseNumber"]}".Trim()}, {party?["address"]?["postalCode"]} {party?["address"]?["city"]}, {party?["address"]?["country"]?["isoAlpha3"]}";
        var pickupPoint = (string?)r["services"]?["pickupPoint"];
        var cod = r["services"]?["cashOnDelivery"];
        var lines = new List<string>
        {
            $"DPD  {(pickupPoint != null ? "PICKUP" : "CLASSIC")}",
            $"Parcel {shipment.ParcelNumber}",
            $"From: {Party(r["sender"])}",
            Address(r["sender"]),
            $"To: {Party(r["receiver"])}",
            Address(r["receiver"]),
            $"Weight: {((int?)r["parcels"]![0]!["weightGrams"] ?? 0) / 1000m:0.000} kg   Ref: {r["references"]?["ref1"]}"
        };
        if (pickupPoint != null)
            lines.Add($"Pickup point: {pickupPoint}");
        if (cod != null)
            lines.Add($"COD: {(int)cod["amountCents"]! / 100m:0.00} {cod["currency"]}");
        return lines;
    }

    private IResult CreatePickupOrders(JsonNode customer, JsonArray body)
    {
        var dsw = (string)customer["dsw"]!;
        var created = new JsonArray();
        lock (_lock)
        {
            foreach (var item in body)
            {
                var request = item as JsonObject;
                if (request == null)
                    return Error(400, "VALIDATION_ERROR", "A pickup order must be an object.");
                var it4emId = (long?)request["customerAddress"]?["it4emId"];
                var arbitrary = request["arbitraryAddress"]?["address"];
                if (it4emId != null && customer["addresses"]!.AsArray().All(a => (long?)a!["it4emId"] != it4emId))
                    return Error(400, "VALIDATION_ERROR", $"Unknown customer address {it4emId}.");
                if (it4emId == null && (string.IsNullOrWhiteSpace((string?)arbitrary?["city"]) || string.IsNullOrWhiteSpace((string?)arbitrary?["street"])))
                    return Error(400, "VALIDATION_ERROR", "customerAddress or arbitraryAddress with street and city is required.");
                if (it4emId == null && (string?)request["customer"]?["dsw"] != dsw)
                    return Error(403, "FORBIDDEN", "customer.dsw does not match the API key.");
                if (!DateOnly.TryParseExact((string?)request["date"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    return Error(400, "VALIDATION_ERROR", "date must be yyyy-MM-dd.");
                if (date < DateOnly.FromDateTime(DateTime.UtcNow) || date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday)
                    return Error(400, "VALIDATION_ERROR", $"No pickup on {date:yyyy-MM-dd}: the date must be a working day, today or later.");

                var order = new PickupOrder { Id = _nextPickupOrderId++, Dsw = dsw };
                _pickupOrders.Add(order);
                if ((string?)request["parcel"]?["parcelNumber"] is { } parcelNumber &&
                    _shipments.FirstOrDefault(s => s.ParcelNumber == parcelNumber && s.Dsw == dsw) is { } shipment)
                    AddEvent(shipment, "03", $"Courier pickup ordered for {date:yyyy-MM-dd}");
                created.Add(new JsonObject { ["id"] = order.Id });
            }
        }
        return Json(created);
    }

    /// <summary>
    /// The labels as a PDF: on A6 one label a page; on A4 the given number of label rows a page,
    /// the first page starting at the given row.
    /// </summary>
    private static byte[] LabelsPdf(IList<List<string>> labels, bool a6, int rows, int startRow)
    {
        var (width, height) = a6 ? (298, 420) : (595, 842);
        var pages = new List<StringBuilder>();
        var row = startRow - 1;
        foreach (var label in labels)
        {
            if (pages.Count == 0 || row >= rows)
            {
                pages.Add(new StringBuilder());
                row = pages.Count == 1 ? startRow - 1 : 0;
            }
            var top = height - row * (height / rows);
            var content = pages[^1];
            content.Append($"10 {top - height / rows + 10} {width - 20} {height / rows - 20} re S\n");
            var y = top - 30;
            foreach (var line in label)
            {
                content.Append($"BT /F1 {(y == top - 30 ? 14 : 10)} Tf 20 {y} Td ({Pdf.Text(line)}) Tj ET\n");
                y -= 16;
            }
            row++;
        }
        return Pdf.Write(pages.Select(p => p.ToString()).ToList(), width, height);
    }
}
