// Replaces the PPL parcel API (MyAPI2) that part 029 calls at PPLSettings.ApiUrl (point it at
// http://127.0.0.1:5100/ppl), and PPL's parcel-shop map that the part's checkout script loads
// beside the map's stylesheet (https://www.ppl.cz/sources/map/main.css, here /ppl/sources/map/).
// API: client-credentials sign-in, the signed-in account's addresses, shipment batches (201 +
// Location; the batch status names each shipment's number), batch labels as a PDF naming each
// shipment, shipment cancel, tracking with events, the status code list, collection orders and
// their cancel. Accounts, status codes and parcel shops come from Data/ppl.json; shipments and
// orders are kept in memory. POST /ppl/shipment/{shipmentNumber}/status?code=N moves a shipment on
// as the carrier would (for tries and tests): 150 taken over, 500 on the way, 343 at the pickup
// point, 450 delivered.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Outside;

public class Ppl : IOutsideServer
{
    private const string Prefix = "/ppl";
    private const string DeliveredCode = "450", CanceledCode = "999";

    private class Parcel
    {
        public string Number = "", ReferenceId = "", ProductType = "", Name = "", Street = "", City = "", Zip = "", Country = "";
        public string? ParcelShopCode, Cod;
        public bool Canceled;
        public List<(string Code, DateTime Date)> Events = new();
    }

    private class CollectionOrder
    {
        public string CustomerReference = "", ReferenceId = "";
        public bool Canceled;
    }

    private readonly object _lock = new();
    private readonly Dictionary<string, (JsonNode Account, DateTime Expires)> _tokens = new();
    private readonly Dictionary<string, List<Parcel>> _batches = new();
    private readonly Dictionary<string, Parcel> _parcels = new();
    private readonly List<CollectionOrder> _orders = new();
    private long _lastNumber = 40_000_000_000;

    private static JsonNode Data() => JsonNode.Parse(File.ReadAllText(Program.DataFile("ppl.json")))!;

    private static IResult Problem(int status, string title, string detail) =>
        Results.Json(new { title, detail, status }, statusCode: status, contentType: "application/problem+json");

    /// <summary>
    /// The account that the request's bearer token was given to, or null.
    /// </summary>
    private JsonNode? Account(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        lock (_lock)
            return header.StartsWith("Bearer ") && _tokens.TryGetValue(header[7..], out var token) && token.Expires > DateTime.UtcNow ? token.Account : null;
    }

    private bool Authorized(HttpRequest request) => Account(request) != null;

    private static string? Text(JsonNode? node, string name) =>
        node?[name] is JsonValue value && value.TryGetValue<string>(out var text) && !string.IsNullOrWhiteSpace(text) ? text.Trim() : null;

    public void Map(WebApplication app)
    {
        var api = app.MapGroup(Prefix);

        api.MapPost("/login/getAccessToken", (HttpRequest request) =>
        {
            var form = request.Form;
            var account = Data()["accounts"]!.AsArray().FirstOrDefault(a =>
                Text(a, "clientId") == form["client_id"] && Text(a, "clientSecret") == form["client_secret"]);
            if (form["grant_type"] != "client_credentials" || account == null)
                return Results.Json(new { error = "invalid_client" }, statusCode: 401);
            var token = Guid.NewGuid().ToString("N");
            lock (_lock)
                _tokens[token] = (account, DateTime.UtcNow.AddSeconds(1800));
            return Results.Json(new { access_token = token, expires_in = 1800 });
        });

        api.MapGet("/customer/address", (HttpRequest request) =>
            Account(request) is { } account ? Results.Content(account["addresses"]!.ToJsonString(), "application/json") : Results.Unauthorized());

        api.MapPost("/shipment/batch", async (HttpRequest request) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            var body = await JsonNode.ParseAsync(request.Body);
            var shipments = body?["shipments"] as JsonArray;
            if (shipments == null || shipments.Count == 0)
                return Problem(400, "Validation failed", "shipments: at least one shipment is required.");

            var parcels = new List<Parcel>();
            foreach (var shipment in shipments)
            {
                var recipient = shipment?["recipient"];
                var product = Text(shipment, "productType");
                var missing = new[] { "name", "street", "city", "zipCode", "country" }.Where(f => Text(recipient, f) == null).ToList();
                if (product == null) missing.Insert(0, "productType");
                if (missing.Count > 0)
                    return Problem(400, "Validation failed", "Missing " + string.Join(", ", missing) + ".");
                var parcelShop = Text(shipment!["specificDelivery"], "parcelShopCode");
                if (product!.Contains("PARCELSHOP") && parcelShop == null)
                    return Problem(400, "Validation failed", $"{product} needs specificDelivery.parcelShopCode.");
                var cod = shipment["cashOnDelivery"];
                var codPrice = cod?["codPrice"]?.GetValue<decimal>() ?? 0;
                if (product.EndsWith("_COD") && (codPrice <= 0 || Text(cod, "codCurrency") == null))
                    return Problem(400, "Validation failed", $"{product} needs cashOnDelivery with codPrice and codCurrency.");
                parcels.Add(new Parcel
                {
                    ReferenceId = Text(shipment, "referenceId") ?? "",
                    ProductType = product,
                    Name = Text(recipient, "name")!,
                    Street = Text(recipient, "street")!,
                    City = Text(recipient, "city")!,
                    Zip = Text(recipient, "zipCode")!,
                    Country = Text(recipient, "country")!,
                    ParcelShopCode = parcelShop,
                    Cod = product.EndsWith("_COD") ? $"{codPrice.ToString("0.00", CultureInfo.InvariantCulture)} {Text(cod, "codCurrency")}" : null
                });
            }

            var batchId = Guid.NewGuid().ToString();
            lock (_lock)
            {
                foreach (var parcel in parcels)
                {
                    parcel.Number = (++_lastNumber).ToString(CultureInfo.InvariantCulture);
                    _parcels[parcel.Number] = parcel;
                }
                _batches[batchId] = parcels;
            }
            return Results.Created($"{request.Scheme}://{request.Host}{Prefix}/shipment/batch/{batchId}", null);
        });

        api.MapGet("/shipment/batch/{batchId}", (HttpRequest request, string batchId) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            lock (_lock)
                return _batches.TryGetValue(batchId, out var parcels)
                    ? Results.Json(new
                    {
                        items = parcels.Select(p => new { shipmentNumber = p.Number })
                    })
                    : Problem(404, "Not found", $"Batch {batchId} does not exist.");
        });

        api.MapGet("/shipment/batch/{batchId}/label", (HttpRequest request, string batchId, int? limit, int? offset) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            List<Parcel>? parcels;
            lock (_lock)
                _batches.TryGetValue(batchId, out parcels);
            if (parcels == null)
                return Problem(404, "Not found", $"Batch {batchId} does not exist.");
            var page = parcels.Skip(offset ?? 0).Take(limit ?? parcels.Count).ToList();
            if (page.Count == 0)
                return Problem(404, "Not found", "No label in this range.");
            return Results.File(LabelPdf(page), "application/pdf", $"{batchId}.pdf");
        });

        api.MapPost("/shipment/{shipmentNumber}/cancel", (HttpRequest request, string shipmentNumber) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            lock (_lock)
            {
                if (!_parcels.TryGetValue(shipmentNumber, out var parcel))
                    return Problem(404, "Not found", $"Shipment {shipmentNumber} does not exist.");
                if (parcel.Canceled || parcel.Events.LastOrDefault().Code == DeliveredCode)
                    return Problem(400, "Cannot cancel", $"Shipment {shipmentNumber} is already {(parcel.Canceled ? "cancelled" : "delivered")}.");
                parcel.Canceled = true;
                parcel.Events.Add((CanceledCode, DateTime.UtcNow));
                return Results.Ok();
            }
        });

        api.MapGet("/shipment", (HttpRequest request, int? limit, int? offset) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            var names = Data()["statusCodes"]!.AsArray().ToDictionary(c => Text(c, "code")!, c => Text(c, "name"));
            var numbers = request.Query["ShipmentNumbers"].SelectMany(n => (n ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            lock (_lock)
            {
                var found = numbers.Where(_parcels.ContainsKey).Select(n => _parcels[n]).Skip(offset ?? 0).Take(limit ?? int.MaxValue).ToList();
                return Results.Json(found.Select(p =>
                {
                    var last = p.Events.LastOrDefault();
                    return new
                    {
                        shipmentNumber = p.Number,
                        shipmentState = last.Code switch
                        {
                            "150" => "PickedUpFromSender",
                            "500" => "Active",
                            "343" => "DeliveredToPickupPoint",
                            "450" => "Delivered",
                            CanceledCode => "Canceled",
                            _ => "Created"
                        },
                        trackAndTrace = new
                        {
                            events = p.Events.Select(e => new { statusId = int.Parse(e.Code, CultureInfo.InvariantCulture) }),
                            lastEventCode = last.Code,
                            lastEventName = last.Code == null ? null : names.GetValueOrDefault(last.Code),
                            lastEventDate = last.Code == null ? (DateTime?)null : last.Date
                        }
                    };
                }).ToList());
            }
        });

        // Shipments gain tracking events only through this call and the cancel call, whereas PPL's
        // service adds events by itself as the parcel travels.
        api.MapPost("/shipment/{shipmentNumber}/status", (string shipmentNumber, string code) =>
        {
            if (!Data()["statusCodes"]!.AsArray().Any(c => Text(c, "code") == code))
                return Results.BadRequest($"Unknown status code {code}.");
            lock (_lock)
            {
                if (!_parcels.TryGetValue(shipmentNumber, out var parcel))
                    return Problem(404, "Not found", $"Shipment {shipmentNumber} does not exist.");
                parcel.Events.Add((code, DateTime.UtcNow));
                return Results.Ok(new { shipmentNumber, code });
            }
        });

        api.MapGet("/codelist/status", (HttpRequest request, int? limit, int? offset) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            var codes = Data()["statusCodes"]!.AsArray().Skip(offset ?? 0).Take(limit ?? int.MaxValue).Select(c => c!.DeepClone()).ToArray();
            return Results.Content(new JsonArray(codes).ToJsonString(), "application/json");
        });

        api.MapPost("/order/batch", async (HttpRequest request) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            var orders = (await JsonNode.ParseAsync(request.Body))?["orders"] as JsonArray;
            if (orders == null || orders.Count == 0)
                return Problem(400, "Validation failed", "orders: at least one order is required.");
            var accepted = new List<CollectionOrder>();
            foreach (var order in orders)
            {
                if (Text(order, "orderType") != "CollectionOrder")
                    return Problem(400, "Validation failed", "orderType: only CollectionOrder is served.");
                if (!DateTime.TryParse(Text(order, "sendDate"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var sendDate) || sendDate.Date < DateTime.UtcNow.Date)
                    return Problem(400, "Validation failed", "sendDate: a date from today on is required.");
                if ((order!["shipmentCount"]?.GetValue<int>() ?? 0) <= 0)
                    return Problem(400, "Validation failed", "shipmentCount: at least one shipment is required.");
                var missing = new[] { "name", "street", "city", "zipCode", "country" }.Where(f => Text(order["sender"], f) == null).ToList();
                if (Text(order, "productType") == null || missing.Count > 0)
                    return Problem(400, "Validation failed", "Missing " + string.Join(", ", missing.Select(f => "sender." + f).Prepend(Text(order, "productType") == null ? "productType" : null).OfType<string>()) + ".");
                accepted.Add(new CollectionOrder { CustomerReference = Text(order, "customerReference") ?? "", ReferenceId = Text(order, "referenceId") ?? "" });
            }
            lock (_lock)
                _orders.AddRange(accepted);
            return Results.Created($"{request.Scheme}://{request.Host}{Prefix}/order/batch/{Guid.NewGuid()}", null);
        });

        api.MapPost("/order/cancel", (HttpRequest request, string? customerReference, string? orderReference) =>
        {
            if (!Authorized(request)) return Results.Unauthorized();
            if (string.IsNullOrWhiteSpace(customerReference) && string.IsNullOrWhiteSpace(orderReference))
                return Problem(400, "Validation failed", "customerReference or orderReference is required.");
            lock (_lock)
            {
                var matching = _orders.Where(o => !o.Canceled
                    && (string.IsNullOrWhiteSpace(customerReference) || o.CustomerReference == customerReference)
                    && (string.IsNullOrWhiteSpace(orderReference) || o.ReferenceId == orderReference)).ToList();
                if (matching.Count == 0)
                    return Problem(404, "Not found", "No open order has these references.");
                matching.ForEach(o => o.Canceled = true);
                return Results.Ok();
            }
        });

        // The parcel-shop map: a list of the data file's parcel shops of the container's country
        // (parcel boxes only where data-box="true"); a click announces the point.
        api.MapGet("/sources/map/parcelshops", (string? country, bool? box) =>
        {
            var shops = Data()["parcelShops"]!.AsArray()
                .Where(s => string.Equals(Text(s, "country"), country ?? "CZ", StringComparison.OrdinalIgnoreCase) && (box == true || s!["box"]?.GetValue<bool>() != true))
                .Select(s => s!.DeepClone()).ToArray();
            return Results.Content(new JsonArray(shops).ToJsonString(), "application/json");
        });
        api.MapGet("/sources/map/main.css", () => Results.Text(MapCss, "text/css"));
        api.MapGet("/sources/map/main.js", () => Results.Text(MapJs, "text/javascript"));
    }

    private const string MapCss = "#ppl-parcelshop-map ul { list-style: none; padding: 0; } #ppl-parcelshop-map button { margin: 2px 0; }";

    /// <summary>
    /// Unlike PPL's parcel-shop widget, which shows the points on a map, this script fetches the
    /// data file's points and lists them as plain buttons.
    /// </summary>
    private const string MapJs = """
        (function () {
            var base = document.currentScript.src.replace(/\/main\.js(\?.*)?$/, '');
            var host = document.getElementById('ppl-parcelshop-map');
            if (!host) return;
            fetch(base + '/parcelshops?country=' + encodeURIComponent(host.dataset.country || 'cz') + '&box=' + (host.dataset.box === 'true'))
                .then(function (response) { return response.json(); })
                .then(function (points) {
                    var list = document.createElement('ul');
                    points.forEach(function (point) {
                        var button = document.createElement('button');
                        button.type = 'button';
                        button.textContent = point.name + ', ' + point.street + ', ' + point.zipCode + ' ' + point.city;
                        button.addEventListener('click', function () {
                            document.dispatchEvent(new CustomEvent('ppl-parcelshop-map', { detail: point }));
                        });
                        var item = document.createElement('li');
                        item.appendChild(button);
                        list.appendChild(item);
                    });
                    host.replaceChildren(list);
                });
        })();
        """;

    /// <summary>
    /// One A6 page per shipment, in Helvetica; letters outside ASCII lose their accents.
    /// </summary>
    private static byte[] LabelPdf(IList<Parcel> parcels) =>
        Pdf.Write(parcels.Select(p =>
        {
            var lines = new List<string> { "PPL", $"Shipment {p.Number}", $"Product {p.ProductType}", $"Reference {p.ReferenceId}", "", p.Name, p.Street, $"{p.Zip} {p.City}", p.Country };
            if (p.ParcelShopCode != null) lines.Add($"Parcel shop {p.ParcelShopCode}");
            if (p.Cod != null) lines.Add($"COD {p.Cod}");
            return "BT /F1 12 Tf 30 400 Td 16 TL " + string.Join(" ", lines.Select(l => $"({Pdf.Text(l)}) '")) + " ET";
        }).ToList(), 298, 420);
}
