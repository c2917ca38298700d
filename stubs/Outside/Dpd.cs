// Replaces DPD CZ's GeoAPI (under /dpd/geoapi/v1, where DPDSettings.GeoApiURL points) and its
// public parcel-shop lookup (GET /dpd/pickup/api/GetParcelShopById?id=&lang=, reached through the
// shop's OutgoingHosts map). Every GeoAPI call needs the x-api-key of a customer in
// Data/dpd.json: the customer's pickup addresses, /me, shipments (numbered, with parcel numbers),
// PDF labels of one or many parcels, tracking with the events that happened to a shipment here,
// and courier pickup orders (create, cancel). Parcel shops come from the same data file.
// Shipments and pickup orders live in memory.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Outside;

public class Dpd : IOutsideServer
{
    private const string GeoApi = "/dpd/geoapi/v1";

    private record Event(int Id, DateTimeOffset CreatedAt, string StatusCode, string Description);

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
    private int _nextEventId = 1;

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

    private void AddEvent(Shipment shipment, string code, string description) =>
        shipment.Events.Add(new Event(_nextEventId++, DateTimeOffset.UtcNow, code, description));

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

        geo.MapGet("/me", (HttpContext http) =>
            Json(new JsonObject { ["dsw"] = (string)http.Items["dsw"]!, ["addresses"] = ((JsonNode)http.Items["customer"]!)["addresses"]!.AsArray().Count }));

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

        app.MapGet("/dpd/pickup/api/GetParcelShopById", (string? id, string? lang) =>
        {
            var shop = Data()["parcelShops"]!.AsArray().FirstOrDefault(s => (string?)s!["id"] == id);
            if (shop == null)
                return Results.Json(new { status = "error", code = 404, count = 0, data = (object?)null }, statusCode: 404);
            var data = (JsonObject)shop.DeepClone();
            data["hours"] = new JsonArray(data["hours"]!.AsArray().Select(h => (JsonNode)Hour(h!, lang)).ToArray());
            var hash = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(data.ToJsonString())));
            return Json(new JsonObject { ["status"] = "ok", ["code"] = 200, ["count"] = 1, ["hash"] = hash, ["data"] = data });
        });
    }

    private static readonly Dictionary<string, string[]> DayNames = new()
    {
        ["cz"] = ["Pondělí", "Úterý", "Středa", "Čtvrtek", "Pátek", "Sobota", "Neděle"],
        ["sk"] = ["Pondelok", "Utorok", "Streda", "Štvrtok", "Piatok", "Sobota", "Nedeľa"],
        ["en"] = ["Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday"]
    };

    /// <summary>
    /// An opening-hours entry in the lookup's shape, the day named in the asked language (cz when
    /// none or unknown).
    /// </summary>
    private static JsonObject Hour(JsonNode hour, string? lang)
    {
        var day = (int)hour["day"]!;
        var names = DayNames.GetValueOrDefault(lang ?? "cz") ?? DayNames["cz"];
        string[] Split(string key) => ((string?)hour[key] ?? "").Split('-') is [var from, var to] ? [from, to] : ["", ""];
        var morning = Split("morning");
        var afternoon = Split("afternoon");
        return new JsonObject
        {
            ["day"] = day, ["dayName"] = names[day - 1],
            ["openMorning"] = morning[0], ["closeMorning"] = morning[1],
            ["openAfternoon"] = afternoon[0], ["closeAfternoon"] = afternoon[1]
        };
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
                created.Add(ShipmentResponse(shipment));
            }
        }
        return Json(created);
    }

    private static JsonObject ShipmentResponse(Shipment shipment)
    {
        var request = shipment.Request;
        var services = request["services"];
        var pickupPoint = (string?)services?["pickupPoint"];
        var cod = services?["cashOnDelivery"];
        return new JsonObject
        {
            ["id"] = shipment.Id,
            ["shipmentType"] = (string?)request["shipmentType"] ?? "Standard",
            ["customer"] = new JsonObject { ["dsw"] = shipment.Dsw },
            ["references"] = request["references"]?.DeepClone(),
            ["parcels"] = new JsonArray(new JsonObject
            {
                ["parcelNumbers"] = new JsonObject { ["main"] = shipment.ParcelNumber, ["back"] = null },
                ["isPrinted"] = shipment.Printed,
                ["weightGrams"] = (int?)request["parcels"]![0]!["weightGrams"]
            }),
            ["services"] = new JsonObject
            {
                ["serviceCode"] = ServiceCode(pickupPoint),
                ["serviceCombination"] = cod != null ? "COD" : "",
                ["selectedServices"] = new JsonObject
                {
                    ["notification"] = (bool?)services?["notification"] ?? false,
                    ["shopToShop"] = (bool?)services?["shopToShop"] ?? false,
                    ["shopToHome"] = false,
                    ["pickupPoint"] = pickupPoint,
                    ["cashOnDelivery"] = cod?.DeepClone()
                }
            }
        };
    }

    private static string ServiceCode(string? pickupPoint) => pickupPoint != null ? "PICKUP" : "CLASSIC";

    private static JsonObject Tracking(Shipment shipment)
    {
        var request = shipment.Request;
        var pickupPoint = (string?)request["services"]?["pickupPoint"];
        return new JsonObject
        {
            ["parcelInfo"] = new JsonObject
            {
                ["sender"] = request["sender"]?.DeepClone(),
                ["receiver"] = request["receiver"]?.DeepClone(),
                ["parcelId"] = shipment.Id,
                ["parcelNumber"] = shipment.ParcelNumber,
                ["serviceDesignation"] = new JsonObject { ["code"] = ServiceCode(pickupPoint), ["combination"] = request["services"]?["cashOnDelivery"] != null ? "COD" : "", ["prefix"] = shipment.ParcelNumber[..4] },
                ["pickupPointId"] = pickupPoint,
                ["cod"] = request["services"]?["cashOnDelivery"]?.DeepClone()
            },
            ["parcelEvents"] = new JsonArray(shipment.Events.Select(e => (JsonNode)new JsonObject
            {
                ["id"] = e.Id.ToString(CultureInfo.InvariantCulture),
                ["createdAt"] = e.CreatedAt.ToString("O"),
                ["status"] = new JsonObject { ["description"] = e.Description, ["statusCode"] = e.StatusCode },
                ["service"] = new JsonObject { ["code"] = ServiceCode(pickupPoint), ["additionalCode"] = null }
            }).ToArray())
        };
    }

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
            return Results.File(LabelPdf.Write(labels, a6, a6 ? 1 : rows, a6 ? 1 : Math.Min(startRow, rows)), "application/pdf");
        }
    }

    private static List<string> LabelLines(Shipment shipment)
    {
        var r = shipment.Request;
        string Party(JsonNode? party) => $"{party?["info"]?["name1"]}";
        string Address(JsonNode? party) =>
            $"{$"{party?["address"]?["street"]} {party?["address"]?["houseNumber"]}".Trim()}, {party?["address"]?["postalCode"]} {party?["address"]?["city"]}, {party?["address"]?["country"]?["isoAlpha3"]}";
        var cod = r["services"]?["cashOnDelivery"];
        var lines = new List<string>
        {
            $"DPD  {ServiceCode((string?)r["services"]?["pickupPoint"])}",
            $"Parcel {shipment.ParcelNumber}",
            $"From: {Party(r["sender"])}",
            Address(r["sender"]),
            $"To: {Party(r["receiver"])}",
            Address(r["receiver"]),
            $"Weight: {((int?)r["parcels"]![0]!["weightGrams"] ?? 0) / 1000m:0.000} kg   Ref: {r["references"]?["ref1"]}"
        };
        if ((string?)r["services"]?["pickupPoint"] is { } point)
            lines.Add($"Pickup point: {point}");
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
                created.Add(new JsonObject
                {
                    ["id"] = order.Id,
                    ["specs"] = new JsonObject
                    {
                        ["customerAddress"] = request["customerAddress"]?.DeepClone(),
                        ["date"] = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        ["note"] = (string?)request["note"] ?? ""
                    },
                    ["statusCode"] = "CREATED",
                    ["statusText"] = "Pickup order created"
                });
            }
        }
        return Json(created);
    }
}

/// <summary>
/// Writes labels as a PDF: on A6 one label a page; on A4 the given number of label rows a page,
/// the first page starting at the given row.
/// </summary>
internal static class LabelPdf
{
    public static byte[] Write(IList<List<string>> labels, bool a6, int rows, int startRow)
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
            content.Append(Invariant($"{10} {top - height / rows + 10} {width - 20} {height / rows - 20} re S\n"));
            var y = top - 30;
            foreach (var line in label)
            {
                content.Append(Invariant($"BT /F1 {(y == top - 30 ? 14 : 10)} Tf 20 {y} Td ({Text(line)}) Tj ET\n"));
                y -= 16;
            }
            row++;
        }

        // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream per page.
        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
        };
        for (var i = 0; i < pages.Count; i++)
        {
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {width} {height}] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
            var stream = pages[i].ToString();
            objects.Add($"<< /Length {Encoding.Latin1.GetByteCount(stream)} >>\nstream\n{stream}endstream");
        }

        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }

    private static string Invariant(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// A PDF string literal's text in ASCII: accents are dropped, other characters become '?',
    /// and the delimiters are escaped.
    /// </summary>
    private static string Text(string text)
    {
        var folded = new string(text.Normalize(NormalizationForm.FormD)
            .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            .Select(c => c < 127 ? c : '?').ToArray());
        return folded.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}
