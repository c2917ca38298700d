// Replaces SendGrid's Web API v3 mail send (POST {base}/v3/mail/send), which part 019's SendGrid
// client calls by its fixed address; the shop's outgoing-address map sends the call here, under
// /sendgrid. The bearer key must be one of Data/sendgrid-keys.json (401 otherwise); a message needs
// a sender, at least one personalization with recipients, a subject and content, every address
// well formed (400 with the errors otherwise). An accepted message gets 202 and an X-Message-Id,
// and is kept in memory: GET /sendgrid/messages lists what was accepted, oldest first.
using System.Collections.Concurrent;
using System.Net.Mail;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Outside;

public class SendGrid : IOutsideServer
{
    private readonly ConcurrentQueue<JsonObject> _accepted = new();

    private static IResult Errors(int status, params string[] messages) =>
        Results.Json(new { errors = messages.Select(message => new { message, field = (string?)null, help = (string?)null }) }, statusCode: status);

    private static bool IsAddress(JsonNode? address) =>
        address?["email"]?.GetValue<string>() is { } email && MailAddress.TryCreate(email, out var parsed) && parsed.Address == email;

    /// <summary>
    /// What is wrong with the message, empty when it can be sent.
    /// </summary>
    private static List<string> Validate(JsonObject message)
    {
        var errors = new List<string>();
        if (!IsAddress(message["from"]))
            errors.Add("The from object must be provided with a valid email address.");
        var personalizations = message["personalizations"] as JsonArray;
        if (personalizations == null || personalizations.Count == 0)
            errors.Add("The personalizations field is required and must have at least one personalization.");
        else
            foreach (var personalization in personalizations)
            {
                var to = personalization?["to"] as JsonArray;
                if (to == null || to.Count == 0)
                    errors.Add("The to array is required for all personalization objects, and must have at least one email object with a valid email address.");
                else if (!to.All(IsAddress))
                    errors.Add("Does not contain a valid address.");
                if (string.IsNullOrEmpty(message["subject"]?.GetValue<string>()) && string.IsNullOrEmpty(personalization?["subject"]?.GetValue<string>()))
                    errors.Add("The subject is required. You can get around this requirement if you use a template with a subject defined or if every personalization has a subject defined.");
            }
        var content = message["content"] as JsonArray;
        if (content == null || content.Count == 0 || content.Any(c => string.IsNullOrEmpty(c?["type"]?.GetValue<string>()) || string.IsNullOrEmpty(c?["value"]?.GetValue<string>())))
            errors.Add("Unless a valid template_id is provided, the content parameter is required. There must be at least one defined content block, each with a type and a non-empty value.");
        return errors;
    }

    public void Map(WebApplication app)
    {
        app.MapPost("/sendgrid/v3/mail/send", async (HttpRequest request) =>
        {
            var keys = JsonSerializer.Deserialize<string[]>(File.ReadAllText(Program.DataFile("sendgrid-keys.json")))!;
            var authorization = request.Headers.Authorization.ToString();
            if (!authorization.StartsWith("Bearer ") || !keys.Contains(authorization["Bearer ".Length..]))
                return Errors(401, "The provided authorization grant is invalid, expired, or revoked");

            JsonObject? message;
            try
            {
                message = await JsonNode.ParseAsync(request.Body) as JsonObject;
            }
            catch (JsonException)
            {
                message = null;
            }
            if (message == null)
                return Errors(400, "Bad Request");
            var errors = Validate(message);
            if (errors.Count > 0)
                return Errors(400, errors.ToArray());

            _accepted.Enqueue(message);
            request.HttpContext.Response.Headers["X-Message-Id"] = Guid.NewGuid().ToString("N");
            return Results.StatusCode(202);
        });
        app.MapGet("/sendgrid/messages", () => Results.Content(new JsonArray(_accepted.Select(m => (JsonNode)m.DeepClone()).ToArray()).ToJsonString(), "application/json"));
    }
}
