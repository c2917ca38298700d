// Replaces the Geis G-Service SOAP API (GService.svc) that part 027 calls through its WCF client
// (BasicHttpBinding, SOAP 1.1): POST /geis/GService.svc, the operations InsertExport, GetLabel,
// DeleteShipment, ShipmentStatus, StatusList, DeliveryRouting and RouteTable. Every call is checked
// against the customer codes and passwords of Data/geis.json; shipments are kept in memory per
// customer, routes and statuses come from the same file. A shipment starts at the file's first
// status; POST /geis/shipments/{number}/status?code=N moves it on as the carrier would (for tries
// and tests). Labels are PDFs written here.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Outside;

public class Geis : IOutsideServer
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Service = "http://tempuri.org/";
    private static readonly XNamespace Contract = "http://schemas.datacontract.org/2004/07/GService.Manager";
    private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

    private record Parcel(string Number, string Customer, XElement Export, JsonNode Route)
    {
        public string StatusCode { get; set; } = "";
    }

    private readonly ConcurrentDictionary<string, Parcel> _parcels = new();
    private int _lastNumber;

    public void Map(WebApplication app)
    {
        app.MapPost("/geis/GService.svc", async (HttpRequest request) =>
        {
            XElement call;
            try
            {
                call = (await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted))
                    .Root!.Element(Soap + "Body")!.Elements().First();
            }
            catch (Exception e) when (e is System.Xml.XmlException or NullReferenceException or InvalidOperationException)
            {
                return Fault("The request is not a SOAP 1.1 message.");
            }

            var operation = call.Name.LocalName;
            var data = JsonNode.Parse(File.ReadAllText(Program.DataFile("geis.json")))!;
            var header = Child(Child(call, "Request"), "Header");
            var body = Child(Child(call, "Request"), "Request");
            var customer = Text(header, "CustomerCode") ?? "";
            var password = Text(header, "Password");
            if (!data["customers"]!.AsArray().Any(c => (string?)c!["code"] == customer && (string?)c["password"] == password))
                return Answer(operation, null, "AUTH", "Invalid customer code or password.");

            return operation switch
            {
                "InsertExport" => InsertExport(operation, body, customer, data),
                "GetLabel" => GetLabel(operation, body, customer),
                "DeleteShipment" => DeleteShipment(operation, body, customer, data),
                "ShipmentStatus" => ShipmentStatus(operation, body, customer, data),
                "StatusList" => Text(body, "DistributionChannel") == data["distributionChannel"]!.ToString()
                    ? Answer(operation, List(data["statuses"]!.AsArray().Select(s => Obj("Status", Value("Code", (string?)s!["code"])))))
                    : Answer(operation, null, "CHANNEL", "Unknown distribution channel."),
                "DeliveryRouting" => DeliveryRouting(operation, body, data),
                "RouteTable" => Text(body, "DistributionChannel") == data["distributionChannel"]!.ToString()
                    ? Answer(operation, List(data["routes"]!.AsArray().Select(r => RouteTable(r!, data))))
                    : Answer(operation, null, "CHANNEL", "Unknown distribution channel."),
                _ => Fault($"Operation {operation} is not served.")
            };
        });

        app.MapPost("/geis/shipments/{number}/status", (string number, string code) =>
        {
            if (!_parcels.TryGetValue(number, out var parcel))
                return Results.NotFound();
            var statuses = JsonNode.Parse(File.ReadAllText(Program.DataFile("geis.json")))!["statuses"]!.AsArray();
            if (!statuses.Any(s => (string?)s!["code"] == code))
                return Results.BadRequest($"Unknown status code {code}.");
            parcel.StatusCode = code;
            return Results.Ok(new { number, code });
        });
    }

    private IResult InsertExport(string operation, XElement? export, string customer, JsonNode data)
    {
        var delivery = Child(export, "DeliveryAddress");
        var missing = new[] { "Name", "Street", "City", "ZipCode", "Country" }.Where(f => string.IsNullOrWhiteSpace(Text(delivery, f))).ToList();
        if (missing.Count > 0)
            return Answer(operation, null, "VALIDATION", "Delivery address lacks " + string.Join(", ", missing) + ".");
        if (!decimal.TryParse(Text(export, "Weight"), NumberStyles.Number, CultureInfo.InvariantCulture, out var weight) || weight <= 0)
            return Answer(operation, null, "VALIDATION", "Weight must be above zero.");

        var route = FindRoute(data, Text(delivery, "Country"), Text(delivery, "ZipCode"));
        if (route == null)
            return Answer(operation, null, "ROUTE", $"No delivery route serves {Text(delivery, "Country")} {Text(delivery, "ZipCode")}.");

        var number = $"{DateTime.UtcNow:yyMMdd}{Interlocked.Increment(ref _lastNumber):D6}";
        _parcels[number] = new Parcel(number, customer, export!, route) { StatusCode = (string)data["statuses"]![0]!["code"]! };
        return Answer(operation, Obj("ResponseObject", Value("PackNumber", number)));
    }

    private IResult GetLabel(string operation, XElement? request, string customer)
    {
        if (Text(request, "Format") is not (null or "0"))
            return Answer(operation, null, "FORMAT", "Only format 0 (PDF) is supported.");
        var position = int.TryParse(Text(request, "Position"), out var p) && p is >= 1 and <= 4 ? p : 1;
        var parcels = Numbers(request).Select(n => Own(n, customer)).OfType<Parcel>().ToList();
        if (parcels.Count == 0)
            return Answer(operation, null, "NOTFOUND", "No such shipment.");

        return Answer(operation, Obj("ResponseObject",
            List("LabelData", parcels.Select(parcel => Obj("LabelDataItem", Value("Data", LabelPdf(parcel, position)))))));
    }

    private IResult DeleteShipment(string operation, XElement? request, string customer, JsonNode data)
    {
        var results = Numbers(request).Select(number =>
        {
            var parcel = Own(number, customer);
            string? error = parcel == null ? "No such shipment."
                : Status(parcel, data) == data["statuses"]!.AsArray().Last() ? "The shipment is already delivered." : null;
            if (error == null)
                _parcels.TryRemove(number, out _);
            return Obj("DeleteShipmentResult", Value("ErrorMessage", error), Value("IsStorno", error == null), Value("ShipmentNumber", number));
        }).ToList();
        return Answer(operation, Obj("ResponseObject", List("ShipmentsNumbers", results)));
    }

    private IResult ShipmentStatus(string operation, XElement? request, string customer, JsonNode data) =>
        Answer(operation, List(Numbers(request).Select(n => Own(n, customer)).OfType<Parcel>().Select(parcel =>
        {
            var status = Status(parcel, data);
            return Obj("ShipmentStatusResponse", Value("ShipmentNumber", parcel.Number),
                Value("StatusCode", (string?)status["code"]), Value("StatusName", (string?)status["name"]));
        })));

    private static IResult DeliveryRouting(string operation, XElement? request, JsonNode data)
    {
        if (Text(request, "DistributionChannel") != data["distributionChannel"]!.ToString())
            return Answer(operation, null, "CHANNEL", "Unknown distribution channel.");
        var route = FindRoute(data, Text(request, "CountryOut"), Text(request, "ZipCodeOut"));
        return route == null
            ? Answer(operation, null, "ROUTE", $"No delivery route serves {Text(request, "CountryOut")} {Text(request, "ZipCodeOut")}.")
            : Answer(operation, Obj("ResponseObject", Value("DeliveryRoute", (string?)route["route"]), Value("DepCode", (string?)route["depot"])));
    }

    private static XElement RouteTable(JsonNode route, JsonNode data) =>
        Obj("RouteTable", Value("Country", (string?)route["country"]), Value("Depot", (string?)route["depot"]),
            Value("DistributionChannel", (int)data["distributionChannel"]!), Value("Route", (string?)route["route"]),
            Obj("ZipCodes", Value("ZipCodeFrom", (string?)route["zipFrom"]), Value("ZipCodeTo", (string?)route["zipTo"])));

    private static JsonNode? FindRoute(JsonNode data, string? country, string? zip)
    {
        if (!int.TryParse(new string((zip ?? "").Where(char.IsDigit).ToArray()), out var number))
            return null;
        return data["routes"]!.AsArray().FirstOrDefault(r => string.Equals((string?)r!["country"], country, StringComparison.OrdinalIgnoreCase)
            && number >= int.Parse((string)r["zipFrom"]!) && number <= int.Parse((string)r["zipTo"]!));
    }

    /// <summary>
    /// The shipment's status as the file names it.
    /// </summary>
    private static JsonNode Status(Parcel parcel, JsonNode data) =>
        data["statuses"]!.AsArray().First(s => (string?)s!["code"] == parcel.StatusCode)!;

    private Parcel? Own(string number, string customer) =>
        _parcels.TryGetValue(number, out var parcel) && parcel.Customer == customer ? parcel : null;

    private static IEnumerable<string> Numbers(XElement? request) =>
        Child(request, "ShipmentNumbers", "ShipmentsNumbers")?.Elements().Select(item => Text(item, "ShipmentNumber")).OfType<string>() ?? [];

    /// <summary>
    /// An A4 page with the label in the quarter given by position (1 top left to 4 bottom right).
    /// </summary>
    private static byte[] LabelPdf(Parcel parcel, int position)
    {
        var export = parcel.Export;
        var to = Child(export, "DeliveryAddress");
        var from = Child(export, "SenderAddress");
        // The label is drawn as these text lines inside a frame, with no barcode, whereas a real
        // Geis label carries the shipment number as a barcode.
        var lines = new[]
        {
            "GEIS  " + parcel.Number,
            $"Depot {parcel.Route["depot"]}  Route {parcel.Route["route"]}",
            "",
            "To: " + Text(to, "Name"),
            Text(to, "Street"),
            $"{Text(to, "ZipCode")} {Text(to, "City")} {Text(to, "Country")}",
            Text(to, "Phone"),
            "",
            $"From: {Text(from, "Name")}, {Text(from, "City")}",
            $"Weight: {Text(export, "Weight")} kg   Ref: {Text(export, "Reference")}",
            decimal.TryParse(Text(export, "CoDValue"), NumberStyles.Number, CultureInfo.InvariantCulture, out var cod) && cod > 0
                ? $"Cash on delivery: {cod.ToString(CultureInfo.InvariantCulture)} {Text(export, "CoDCurrency")}" : ""
        };
        var x = position is 2 or 4 ? 297.5 : 0;
        var y = position is 1 or 2 ? 421 : 0;
        var content = new StringBuilder(FormattableString.Invariant($"{x + 10} {y + 10} 277.5 401 re S\nBT /F1 12 Tf 15 TL {x + 25} {y + 380} Td\n"));
        foreach (var line in lines)
            content.Append('(').Append(Pdf.Text(line)).Append(") Tj T*\n");
        content.Append("ET");
        return Pdf.Write([content.ToString()], 595, 842);
    }

    private static XElement? Child(XElement? element, params string[] names) =>
        element?.Elements().FirstOrDefault(e => names.Contains(e.Name.LocalName));

    private static string? Text(XElement? element, string name) =>
        Child(element, name) is { } child && (string?)child.Attribute(Xsi + "nil") != "true" ? child.Value : null;

    /// <summary>
    /// A data contract: its members in the ordinal order of their names, as the client reads them.
    /// </summary>
    private static XElement Obj(string name, params XElement?[] members) =>
        new(Contract + name, members.OfType<XElement>().OrderBy(m => m.Name.LocalName, StringComparer.Ordinal));

    private static XElement List(string name, IEnumerable<XElement> items) => new(Contract + name, items);

    private static XElement List(IEnumerable<XElement> items) => List("ResponseObject", items);

    private static XElement? Value(string name, object? value) => value switch
    {
        null => null,
        byte[] bytes => new XElement(Contract + name, Convert.ToBase64String(bytes)),
        _ => new XElement(Contract + name, value)
    };

    private static IResult Answer(string operation, XElement? responseObject, string? errorCode = null, string? errorMessage = null) =>
        Envelope(new XElement(Service + operation + "Response",
            new XElement(Service + operation + "Result",
                new XAttribute(XNamespace.Xmlns + "a", Contract), new XAttribute(XNamespace.Xmlns + "i", Xsi),
                Value("ErrorCode", errorCode), Value("ErrorMessage", errorMessage), responseObject,
                Value("Status", errorCode == null ? "OK" : "Error"))), 200);

    private static IResult Fault(string message) =>
        Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", message)), 500);

    private static IResult Envelope(XElement body, int statusCode) =>
        Results.Content(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting),
            "text/xml; charset=utf-8", Encoding.UTF8, statusCode);
}
