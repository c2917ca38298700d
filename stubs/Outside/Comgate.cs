// Replaces the Comgate payment gateway, a billing service that is not rebuilt. Under /comgate:
// POST /comgate/v1.0/create takes the shop's JSON and creates a payment for a merchant and secret
// listed in Data/comgate-merchants.json, answering in the gateway's url-encoded form (code,
// message, transId, redirect); GET /comgate/payment/{transId} is the page the customer is sent to.
// Every payment stays unpaid: only a test's own call, POST /comgate/test/pay/{transId} (or
// /comgate/test/cancel/{transId}), settles one, and the stand-in then posts the result as a form to
// the merchant's result URL (the shop's /Handler; ?resultUrl= names another) and answers with the
// shop's reply.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Outside;

public class Comgate : IOutsideServer
{
    private record Payment(string TransId, string Merchant, string Secret, string ResultUrl, bool Test, int Price, string Curr,
        string RefId, string? Label, string? PayerId, string? Method, string? Email, string? Phone)
    {
        public string Status { get; set; } = "PENDING";
    }

    /// <summary>
    /// Payments are kept only in this process's memory, so a restart loses them, unlike the
    /// gateway's own records.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Payment> Payments = new();
    private static readonly HttpClient Http = new();

    public void Map(WebApplication app)
    {
        app.MapPost("/comgate/v1.0/create", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body) as JsonObject;
            string? Field(string name) => body?[name]?.ToString();

            var merchant = JsonNode.Parse(File.ReadAllText(Program.DataFile("comgate-merchants.json")))!.AsArray()
                .FirstOrDefault(m => (string?)m!["merchant"] == Field("merchant") && (string?)m!["secret"] == Field("secret"));
            if (merchant == null)
                return Reply(("code", "1"), ("message", "Unknown merchant or wrong secret"));
            if (!int.TryParse(Field("price"), NumberStyles.None, CultureInfo.InvariantCulture, out var price) || price <= 0)
                return Reply(("code", "2"), ("message", "The price must be a positive whole number of minor units"));
            if (!Regex.IsMatch(Field("curr") ?? "", "^[A-Z]{3}$"))
                return Reply(("code", "2"), ("message", "The currency must be a three-letter code"));
            if (string.IsNullOrEmpty(Field("refId")))
                return Reply(("code", "2"), ("message", "The refId is missing"));

            var transId = string.Join('-', Enumerable.Range(0, 3).Select(_ => RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 4)));
            Payments[transId] = new Payment(transId, (string)merchant["merchant"]!, (string)merchant["secret"]!, (string)merchant["resultUrl"]!,
                Field("test") is "1" or "true", price, Field("curr")!, Field("refId")!, Field("label"), Field("payerId"), Field("method"),
                Field("email"), Field("phone"));
            return Reply(("code", "0"), ("message", "OK"), ("transId", transId),
                ("redirect", $"{request.Scheme}://{request.Host}/comgate/payment/{transId}"));
        });

        // This page is a read-only summary. Unlike the gateway's payment page, it offers no way to
        // pay or choose a method, so the customer's visit leaves the payment as it was.
        app.MapGet("/comgate/payment/{transId}", (string transId) =>
        {
            if (!Payments.TryGetValue(transId, out var payment))
                return Results.NotFound();
            var rows = new (string, object?)[]
            {
                ("Payment", payment.TransId), ("Order", payment.RefId), ("Amount", $"{payment.Price / 100m:0.00} {payment.Curr}"),
                ("Test payment", payment.Test ? "yes" : "no"), ("Payer", payment.PayerId), ("E-mail", payment.Email), ("Status", payment.Status)
            };
            return Results.Content("<!DOCTYPE html><html><body><h1>Comgate payment</h1><dl>" +
                string.Concat(rows.Select(r => $"<dt>{r.Item1}</dt><dd>{WebUtility.HtmlEncode(r.Item2?.ToString())}</dd>")) +
                "</dl></body></html>", "text/html; charset=utf-8");
        });

        // These routes have no counterpart in the real gateway. They stand in for the customer
        // finishing or cancelling the payment, which the gateway would report on its own.
        app.MapPost("/comgate/test/{action:regex(^(pay|cancel)$)}/{transId}", async (string action, string transId, string? resultUrl) =>
        {
            if (!Payments.TryGetValue(transId, out var payment))
                return Results.NotFound();
            if (payment.Status != "PENDING")
                return Results.Conflict($"The payment is {payment.Status} already");
            payment.Status = action == "pay" ? "PAID" : "CANCELLED";

            var fields = new Dictionary<string, string?>
            {
                ["merchant"] = payment.Merchant, ["test"] = payment.Test ? "true" : "false",
                ["price"] = payment.Price.ToString(CultureInfo.InvariantCulture), ["curr"] = payment.Curr, ["label"] = payment.Label,
                ["refId"] = payment.RefId, ["method"] = payment.Method, ["email"] = payment.Email, ["phone"] = payment.Phone,
                ["transId"] = payment.TransId, ["secret"] = payment.Secret, ["status"] = payment.Status
            };
            var answer = await Http.PostAsync(resultUrl ?? payment.ResultUrl,
                new FormUrlEncodedContent(fields.Where(f => f.Value != null).Select(f => KeyValuePair.Create(f.Key, f.Value!))));
            return Results.Content(await answer.Content.ReadAsStringAsync(), answer.Content.Headers.ContentType?.ToString(), null, (int)answer.StatusCode);
        });
    }

    private static IResult Reply(params (string Key, string Value)[] fields) =>
        Results.Content(string.Join('&', fields.Select(f => $"{f.Key}={Uri.EscapeDataString(f.Value)}")), "application/x-www-form-urlencoded");
}
