// Replaces Packeta's (Zásilkovna's) SOAP API and its pickup-point feed, which part 028 calls:
// - SOAP 1.1 at POST /packeta/soap (point PacketaSettings.ApiUrl at https://127.0.0.1:5101/packeta/soap;
//   the part's client insists on https, see https/setup.sh): createPacket,
//   cancelPacket, packetStatus, packetLabelPdf, packetsLabelsPdf, createCourierPickup and
//   cancelCourierPickup, each checking the API password. Packets and courier pickups live in memory;
//   labels are real PDFs drawn here.
// - the branch feed GET /packeta/v5/{apiKey}/branch/json?country=cz (the shop's OutgoingHosts map
//   sends pickup-point.api.packeta.com here): 200 with the country's branches for the configured
//   key, 401 for any other.
// - POST /packeta/packets/{id}/status?code=N moves a packet on as the carrier would (for tries and tests).
// Credentials, branches and home-delivery carriers come from Data/packeta.json.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Outside;

public class Packeta : IOutsideServer
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Api = "http://www.zasilkovna.cz/api/soap.wsdl";

    /// <summary>
    /// Packeta's status codes that packets take here, with their description.
    /// </summary>
    private static readonly Dictionary<int, string> Statuses = new()
    {
        [1] = "Packet data have been received.",
        [2] = "Packet has been accepted at the branch.",
        [3] = "Packet is waiting to be dispatched.",
        [4] = "Packet is on its way to the destination.",
        [5] = "Packet is ready for pickup at the destination.",
        [6] = "Packet has been handed to the external carrier.",
        [7] = "Packet has been picked up by the recipient.",
        [9] = "Packet is on its way back to the sender.",
        [10] = "Packet has been returned to the sender.",
        [11] = "Packet has been cancelled.",
        [12] = "Packet has been collected by the courier."
    };

    /// <summary>
    /// Label sizes and paper sizes in points (portrait).
    /// </summary>
    private static readonly Dictionary<string, (double W, double H)> Paper = new()
    {
        ["A4"] = (595.28, 841.89),
        ["A6"] = (297.64, 419.53),
        ["A7"] = (209.76, 297.64),
        ["A8"] = (147.40, 209.76)
    };

    private class Packet
    {
        public string Id = "";
        public string Number = "", Name = "", Surname = "", Eshop = "", Currency = "", Destination = "";
        public uint AddressId;
        public decimal? Cod;
        public decimal Value, Weight;
        public int Status = 1;
    }

    private class SoapFault : Exception
    {
        public SoapFault(string detail, string message, XElement? content = null) : base(message)
        {
            Detail = detail;
            Content = content;
        }

        public string Detail { get; }
        public XElement? Content { get; }
    }

    private readonly object _lock = new();
    private readonly Dictionary<string, Packet> _packets = new();
    private readonly Dictionary<string, string[]> _pickups = new();
    private long _nextPacketId = 4000000001;
    private int _nextPickupId = 1;

    private static JsonNode Data() => JsonNode.Parse(File.ReadAllText(Program.DataFile("packeta.json")))!;

    public void Map(WebApplication app)
    {
        app.MapPost("/packeta/soap", async (HttpRequest request) =>
        {
            var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted);
            var call = envelope.Root?.Element(Soap + "Body")?.Elements().FirstOrDefault();
            if (call == null)
                return Reply(Fault("s:Client", "Not a SOAP 1.1 request.", null, null), 500);
            try
            {
                if (Arg(call, "apiPassword") != (string?)Data()["apiPassword"])
                    throw new SoapFault("IncorrectApiPasswordFault", "Incorrect API password.");
                XElement result;
                lock (_lock)
                    result = Call(call);
                return Reply(result, 200);
            }
            catch (SoapFault fault)
            {
                return Reply(Fault("s:Client", fault.Message, fault.Detail, fault.Content), 500);
            }
        });

        app.MapGet("/packeta/v5/{apiKey}/branch/json", (string apiKey, string? country) =>
        {
            var data = Data();
            if (apiKey != (string?)data["apiKey"])
                return Results.Json(new { error = "Invalid API key." }, statusCode: 401);
            var branches = data["branches"]!.AsArray()
                .Where(b => string.IsNullOrEmpty(country) || string.Equals((string?)b!["country"], country, StringComparison.OrdinalIgnoreCase))
                .Select(b => b!.DeepClone())
                .ToArray();
            return Results.Content(new JsonArray(branches).ToJsonString(), "application/json");
        });

        // Packet statuses change here only through this call and cancelPacket, whereas Packeta's
        // service moves packets on by itself as the carrier handles them.
        app.MapPost("/packeta/packets/{id}/status", (string id, int code) =>
        {
            lock (_lock)
            {
                if (!_packets.TryGetValue(id, out var packet))
                    return Results.NotFound();
                if (!Statuses.ContainsKey(code))
                    return Results.BadRequest($"Unknown status code {code}.");
                packet.Status = code;
                return Results.Ok(new { id, code });
            }
        });
    }

    private XElement Call(XElement call)
    {
        var operation = call.Name.LocalName;
        switch (operation)
        {
            case "createPacket":
            {
                var attributes = Child(call, "attributes");
                var destination = Validate(attributes);
                var packet = new Packet
                {
                    Id = (_nextPacketId++).ToString(CultureInfo.InvariantCulture),
                    Number = Arg(attributes, "number") ?? "",
                    Name = Arg(attributes, "name") ?? "",
                    Surname = Arg(attributes, "surname") ?? "",
                    Eshop = Arg(attributes, "eshop") ?? "",
                    Currency = Arg(attributes, "currency") ?? "",
                    AddressId = uint.Parse(Arg(attributes, "addressId")!, CultureInfo.InvariantCulture),
                    Cod = Decimal(attributes, "cod"),
                    Value = Decimal(attributes, "value") ?? 0m,
                    Weight = Decimal(attributes, "weight") ?? 0m,
                    Destination = destination
                };
                _packets[packet.Id] = packet;
                return Response(operation, Result(operation, ("id", packet.Id)));
            }
            case "cancelPacket":
            {
                var packet = Find(Arg(call, "packetId"));
                if (packet.Status != 1 && packet.Status != 11)
                    throw new SoapFault("CancelNotAllowedFault", $"Packet {packet.Id} can no longer be cancelled.");
                packet.Status = 11;
                return Response(operation);
            }
            case "packetStatus":
            {
                var packet = Find(Arg(call, "packetId"));
                return Response(operation, Result(operation,
                    ("statusCode", packet.Status.ToString(CultureInfo.InvariantCulture)), ("statusText", Statuses[packet.Status])));
            }
            case "packetLabelPdf":
            {
                var packet = Find(Arg(call, "packetId"));
                var pdf = LabelsPdf(new[] { packet }, Arg(call, "format"), Arg(call, "offset"));
                return Response(operation, new XElement(operation + "Result", Convert.ToBase64String(pdf)));
            }
            case "packetsLabelsPdf":
            {
                var ids = Ids(call);
                if (ids.Length == 0)
                    throw new SoapFault("NoPacketIdsFault", "No packet ids given.");
                var unknown = ids.Where(id => !_packets.ContainsKey(id)).ToArray();
                if (unknown.Length > 0)
                    throw new SoapFault("PacketIdsFault", "Unknown packet ids: " + string.Join(", ", unknown));
                var pdf = LabelsPdf(ids.Select(id => _packets[id]).ToArray(), Arg(call, "format"), Arg(call, "offset"));
                return Response(operation, new XElement(operation + "Result", Convert.ToBase64String(pdf)));
            }
            case "createCourierPickup":
            {
                var ids = Ids(call);
                var date = Child(call, "pickupDate");
                if (string.IsNullOrWhiteSpace(Arg(call, "eshop")) || !uint.TryParse(Arg(call, "addressId"), out var addressId) || addressId == 0)
                    throw new SoapFault("ArgumentsFault", "eshop and addressId are required.");
                if (ids.Length == 0 || ids.Any(id => !_packets.TryGetValue(id, out var p) || p.Status == 11))
                    throw new SoapFault("PacketIdsFault", "Every packet must exist and not be cancelled.");
                if (!DateTime.TryParse(Arg(date, "from"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
                    || !DateTime.TryParse(Arg(date, "to"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var to)
                    || from >= to)
                    throw new SoapFault("ArgumentsFault", "The pickup window must run from an earlier to a later time.");
                var pickupId = "PU" + (_nextPickupId++).ToString("D6", CultureInfo.InvariantCulture);
                _pickups[pickupId] = ids;
                return Response(operation, Result(operation, ("pickupId", pickupId), ("externalId", $"EXT-{addressId}-{from:yyyyMMdd}")));
            }
            case "cancelCourierPickup":
                if (!_pickups.Remove(Arg(call, "pickupId") ?? ""))
                    throw new SoapFault("ArgumentsFault", "Unknown pickup id.");
                return Response(operation);
            // Only the seven operations above are answered, and any other gets a fault, whereas
            // Packeta's SOAP API offers further operations.
            default:
                throw new SoapFault("NotSupportedFault", $"Operation {operation} is not offered by this stand-in.");
        }
    }

    /// <summary>
    /// Checks a packet's attributes as the API does; answers the destination's name.
    /// </summary>
    private static string Validate(XElement attributes)
    {
        var faults = new List<(string Name, string Fault)>();
        void Require(string name)
        {
            if (string.IsNullOrWhiteSpace(Arg(attributes, name)))
                faults.Add((name, "Value is required."));
        }

        foreach (var name in new[] { "number", "name", "surname", "eshop" })
            Require(name);
        if (string.IsNullOrWhiteSpace(Arg(attributes, "email")) && string.IsNullOrWhiteSpace(Arg(attributes, "phone")))
            faults.Add(("email", "E-mail or phone is required."));
        if (!(Decimal(attributes, "value") > 0m))
            faults.Add(("value", "Value must be greater than zero."));
        if (Decimal(attributes, "cod") != null && string.IsNullOrWhiteSpace(Arg(attributes, "currency")))
            faults.Add(("currency", "Currency is required with cash on delivery."));

        var data = Data();
        var addressId = Arg(attributes, "addressId");
        var branch = data["branches"]!.AsArray().FirstOrDefault(b => $"{b!["id"]}" == addressId);
        var carrier = data["homeDeliveryCarriers"]!.AsArray().FirstOrDefault(c => $"{c!["id"]}" == addressId);
        var destination = "";
        if (branch != null)
            destination = $"{branch["name"]}";
        else if (carrier != null)
        {
            foreach (var name in new[] { "street", "city", "zip" })
                Require(name);
            destination = $"{carrier["name"]}: {Arg(attributes, "street")} {Arg(attributes, "houseNumber")}, {Arg(attributes, "zip")} {Arg(attributes, "city")}";
        }
        else
            faults.Add(("addressId", $"Unknown pickup point or carrier {addressId}."));

        if (faults.Count > 0)
            throw new SoapFault("PacketAttributesFault", "Packet attributes are not valid.",
                new XElement(Api + "attributes", faults.Select(f =>
                    new XElement(Api + "fault", new XElement(Api + "name", f.Name), new XElement(Api + "fault", f.Fault)))));
        return destination;
    }

    private Packet Find(string? id) =>
        id != null && _packets.TryGetValue(id, out var packet)
            ? packet
            : throw new SoapFault("PacketIdFault", $"Unknown packet id {id}.");

    private static XElement? ChildOrNull(XElement parent, string name) =>
        parent.Elements().FirstOrDefault(e => e.Name.LocalName == name);

    private static XElement Child(XElement parent, string name) =>
        ChildOrNull(parent, name) ?? throw new SoapFault("ArgumentsFault", $"{name} is missing.");

    private static string? Arg(XElement parent, string name)
    {
        var element = ChildOrNull(parent, name);
        return element == null || (bool?)element.Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil") == true
            ? null
            : element.Value;
    }

    private static decimal? Decimal(XElement parent, string name) =>
        decimal.TryParse(Arg(parent, name), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : null;

    private static string[] Ids(XElement call) =>
        ChildOrNull(call, "packetIds")?.Elements().Select(e => e.Value.Trim()).Where(v => v.Length > 0).ToArray() ?? Array.Empty<string>();

    private static string Barcode(string id) => id.Length == 10 ? $"Z {id[..3]} {id[3..7]} {id[7..]}" : "Z " + id;

    /// <summary>
    /// The response wrapper of an operation, in the API's namespace; its parts are unqualified.
    /// </summary>
    private static XElement Response(string operation, params XElement[] parts) =>
        new(Api + (operation + "Response"), parts);

    private static XElement Result(string operation, params (string Name, string Value)[] fields) =>
        new(operation + "Result", fields.Select(f => new XElement(Api + f.Name, f.Value)));

    private static XElement Fault(string code, string message, string? detail, XElement? content) =>
        new(Soap + "Fault",
            new XElement("faultcode", code),
            new XElement("faultstring", message),
            detail == null ? null : new XElement("detail", new XElement(Api + detail, content)));

    private static IResult Reply(XElement body, int status) =>
        Results.Content(
            new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap.NamespaceName), new XElement(Soap + "Body", body))).ToString(SaveOptions.DisableFormatting),
            "text/xml; charset=utf-8", Encoding.UTF8, status);

    /// <summary>
    /// Draws the labels, as many to a sheet as the format fits, skipping offset places on the first.
    /// </summary>
    private static byte[] LabelsPdf(IReadOnlyList<Packet> packets, string? format, string? offsetText)
    {
        var parts = (format ?? "").Split(" on ");
        if (parts.Length != 2 || !Paper.TryGetValue(parts[0], out var label) || !Paper.TryGetValue(parts[1], out var sheet)
            || label.W > sheet.W || label.H > sheet.H)
            throw new SoapFault("UnknownLabelFormatFault", $"Unknown label format '{format}'.");
        var columns = (int)(sheet.W / label.W);
        var perSheet = columns * (int)(sheet.H / label.H);
        var offset = int.TryParse(offsetText, out var o) ? Math.Clamp(o, 0, perSheet - 1) : 0;

        var pages = new List<StringBuilder>();
        for (var i = 0; i < packets.Count; i++)
        {
            var place = offset + i;
            if (place % perSheet == 0 || pages.Count == 0)
                pages.Add(new StringBuilder());
            var x = place % perSheet % columns * label.W;
            var y = sheet.H - (place % perSheet / columns + 1) * label.H;
            DrawLabel(pages[^1], packets[i], x, y, label.W, label.H);
        }
        return Pdf.Write(pages.Select(p => p.ToString()).ToList(), sheet.W, sheet.H);
    }

    /// <summary>
    /// The barcode is printed only as its text, with no bars drawn, unlike Packeta's labels, which
    /// carry a scannable barcode.
    /// </summary>
    private static void DrawLabel(StringBuilder page, Packet packet, double x, double y, double w, double h)
    {
        string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
        var size = w / 18;
        var margin = w / 14;
        page.Append($"{F(x + 4)} {F(y + 4)} {F(w - 8)} {F(h - 8)} re S\n");
        var lines = new List<(double Size, string Text)>
        {
            (size * 1.6, "Packeta"),
            (size * 1.3, Barcode(packet.Id)),
            (size, $"{packet.Name} {packet.Surname}"),
            (size * 0.8, packet.Destination),
            (size * 0.8, $"Order {packet.Number}, {packet.Eshop}"),
            (size * 0.8, $"Weight {packet.Weight.ToString("0.###", CultureInfo.InvariantCulture)} kg"),
            (size, packet.Cod is decimal cod ? $"COD {cod.ToString("0.00", CultureInfo.InvariantCulture)} {packet.Currency}" : "No COD")
        };
        var top = y + h - margin;
        foreach (var (fontSize, text) in lines)
        {
            top -= fontSize * 1.5;
            var fits = (int)((w - 2 * margin) / (fontSize * 0.5));
            page.Append($"BT /F1 {F(fontSize)} Tf {F(x + margin)} {F(top)} Td ({Pdf.Text(text.Length > fits ? text[..Math.Max(0, fits - 3)] + "..." : text)}) Tj ET\n");
        }
    }
}
