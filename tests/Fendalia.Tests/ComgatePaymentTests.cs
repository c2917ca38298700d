/*
 * Runs the Comgate payment plugin end to end against the payment server at OutsideServers.Address.
 * ConfigureAsync saves the settings. CheckoutAsync places an order through the QRPaymentTests
 * checkout helpers and reads the order id back from the gateway's payment page. CallbackAsync
 * posts a gateway result straight to the shop's /Handler, while the paid-callback test lets the
 * gateway call back over a real port instead. The remaining tests cover the cancel and pending
 * pages, per-store settings, install defaults and the admin menu.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Data;

namespace Fendalia.Tests;

/// <summary>
/// 024: payment through the Comgate gateway (its stand-in in stubs/Outside): the order placed at
/// checkout is created as a payment at the gateway and the customer sent there; the gateway's
/// callback settles the order; the return pages; the admin page, menu and install defaults.
/// </summary>
public class ComgatePaymentTests
{
    /// <summary>
    /// This name is both the payment method's radio value at checkout and the value stored on the
    /// order.
    /// </summary>
    private const string SystemName = "Fendalia.Plugin.Payments.Comgate";
    private const string Configure = "/Admin/Comgate/Configure";
    /// <summary>
    /// The callback is accepted only when it carries this secret. Settings saves the same value.
    /// </summary>
    private const string Secret = "fendalia-comgate-demo-secret";
    /// <summary>
    /// A plain client for reading the gateway's pages directly. It is static so all tests share one
    /// instance.
    /// </summary>
    private static readonly HttpClient Outside = new();

    /// <summary>
    /// Exactly fourteen entries; the store-scope test counts one row per entry. Url points at the
    /// outside server's create endpoint instead of the install default, and IsTest false shows on
    /// the gateway page as "no".
    /// </summary>
    private static Dictionary<string, string> Settings() => new()
    {
        ["Identifier"] = "400123", ["Secret"] = Secret, ["Url"] = OutsideServers.Address + "/comgate/v1.0/create", ["IsTest"] = "false",
        ["UrlPaid"] = "http://localhost:5000/checkout/completed", ["UrlCancelled"] = "http://localhost:5000/cancelPayment",
        ["UrlPending"] = "http://localhost:5000/paymentPending", ["UrlResult"] = "http://localhost:5000/handler",
        ["MethodDescription"] = "Kartou nebo bankovním převodem přes Comgate.", ["CancelledTitle"] = "Platba zrušena",
        ["CancelledText"] = "Platbu jste zrušili.", ["PendingTitle"] = "Čekáme na platbu", ["PendingText"] = "Brána nám ještě nepotvrdila platbu.",
        ["SkipInfo"] = "true"
    };

    private static async Task<Browser> ConfigureAsync(Shop shop, Dictionary<string, string>? settings = null)
    {
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync(Configure, settings ?? Settings());
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    /// <summary>
    /// The customer checks out with Comgate (backpack 1 890 + shipping 99); returns the gateway
    /// address the browser was sent to and the order id.
    /// </summary>
    private static async Task<(Uri Gateway, int OrderId)> CheckoutAsync(Shop shop, Browser? customer = null)
    {
        // The confirm response follows the redirect. Its RequestMessage is the last request made,
        // so RequestUri is the gateway address the customer ended up at.
        var confirmed = await QRPaymentTests.ConfirmAsync(customer ?? await QRPaymentTests.ToPaymentMethodAsync(shop), SystemName);
        var gateway = confirmed.RequestMessage!.RequestUri!;
        Assert.StartsWith(OutsideServers.Address + "/comgate/payment/", gateway.ToString());
        // The order id is read from the Order row of the gateway's payment page, so it is the
        // refId the shop actually sent.
        var orderId = int.Parse(Regex.Match(await Outside.GetStringAsync(gateway), "<dt>Order</dt><dd>(\\d+)</dd>").Groups[1].Value);
        return (gateway, orderId);
    }

    /// <summary>
    /// price is in minor units: 198900 is 1 989.00 CZK times 100. The order id is sent as refId;
    /// the merchant and transId are fixed values.
    /// </summary>
    private static Task<HttpResponseMessage> CallbackAsync(Shop shop, int orderId, string secret, string status) =>
        shop.CreateClient().PostAsync("/Handler", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["merchant"] = "400123", ["test"] = "false", ["price"] = "198900", ["curr"] = "CZK", ["refId"] = orderId.ToString(),
            ["transId"] = "AB12-CD34-EF56", ["secret"] = secret, ["status"] = status
        }));

    [Fact]
    public async Task Placing_the_order_creates_the_payment_at_the_gateway_and_sends_the_customer_there()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        var customer = await QRPaymentTests.ToPaymentMethodAsync(shop);
        Assert.Matches($"value=\"{SystemName}\"[^>]*/>\\s*<label[^>]*>Comgate</label>\\s*" +
                       "<div class=\"method-description\">Kartou nebo bankovním převodem přes Comgate.</div>", await customer.GetPageAsync("/checkout/paymentmethod"));

        var (gateway, orderId) = await CheckoutAsync(shop, customer);
        // What the shop sent: the order as refId, the order total in minor units, the customer as
        // payer, the test flag from the settings.
        var payment = await Outside.GetStringAsync(gateway);
        // 1989.00 is the backpack's 1 890 plus 99 shipping. Payer 2 is the signed-in customer's
        // id.
        Assert.Contains("<dt>Amount</dt><dd>1989.00 CZK</dd><dt>Test payment</dt><dd>no</dd><dt>Payer</dt><dd>2</dd>" +
                        "<dt>E-mail</dt><dd>jan.novak@example.cz</dd><dt>Status</dt><dd>PENDING</dd>", payment);
        var order = await QRPaymentTests.OrderAsync(shop, orderId);
        // Until the gateway calls back, the order keeps a pending payment status.
        Assert.Equal((SystemName, PaymentStatus.Pending, 1989m), (order.PaymentMethodSystemName, order.PaymentStatus, order.OrderTotal));
    }

    [Fact]
    public async Task A_customer_shopping_in_EUR_is_charged_the_converted_total_in_EUR()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        // This switches the customer to EUR before checkout, so the gateway receives the converted
        // amount.
        await QRPaymentTests.InEurAsync(shop);
        var (gateway, _) = await CheckoutAsync(shop);
        // 1 989 CZK at 0.04
        Assert.Contains("<dt>Amount</dt><dd>79.56 EUR</dd>", await Outside.GetStringAsync(gateway));
    }

    [Fact]
    public async Task The_gateways_callback_for_a_paid_payment_marks_the_order_paid()
    {
        await using var shop = new Shop();
        // A real port lets the gateway post its result to the shop; the in-memory client cannot be
        // reached from outside.
        shop.UseKestrel(5075);
        await ConfigureAsync(shop);
        var (gateway, orderId) = await CheckoutAsync(shop);

        // The last path segment of the gateway address is the payment's id. resultUrl sends the
        // callback to the Kestrel port opened above.
        var paid = await Outside.PostAsync($"{OutsideServers.Address}/comgate/test/pay/{gateway.Segments.Last()}?resultUrl=http://127.0.0.1:5075/Handler", null);
        Assert.Equal((HttpStatusCode.OK, "{\"message\":\"Payment processed successfully\"}"), (paid.StatusCode, await paid.Content.ReadAsStringAsync()));
        var order = await QRPaymentTests.OrderAsync(shop, orderId);
        Assert.Equal((PaymentStatus.Paid, OrderStatus.Processing), (order.PaymentStatus, order.OrderStatus));
    }

    [Fact]
    public async Task A_callback_with_a_wrong_secret_or_for_no_order_is_refused_and_only_paid_or_cancelled_change_the_order()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        // Seed order 2 is pending.
        Assert.Equal(HttpStatusCode.BadRequest, (await CallbackAsync(shop, 2, "guessed-secret", "PAID")).StatusCode);
        // The right secret for an order that does not exist is refused too.
        Assert.Equal(HttpStatusCode.BadRequest, (await CallbackAsync(shop, 99, Secret, "PAID")).StatusCode);
        // PENDING is acknowledged with 200 but leaves the order as it was, as the next check
        // shows.
        Assert.Equal(HttpStatusCode.OK, (await CallbackAsync(shop, 2, Secret, "PENDING")).StatusCode);
        var order = await QRPaymentTests.OrderAsync(shop, 2);
        Assert.Equal((PaymentStatus.Pending, OrderStatus.Pending), (order.PaymentStatus, order.OrderStatus));

        // CANCELLED voids the payment and cancels the order.
        Assert.Equal(HttpStatusCode.OK, (await CallbackAsync(shop, 2, Secret, "CANCELLED")).StatusCode);
        order = await QRPaymentTests.OrderAsync(shop, 2);
        Assert.Equal((PaymentStatus.Voided, OrderStatus.Cancelled), (order.PaymentStatus, order.OrderStatus));
    }

    [Fact]
    public async Task The_cancel_and_pending_pages_show_the_configured_titles_and_texts()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        var customer = shop.Browse();
        Assert.Matches("<h1>Platba zrušena</h1>\\s*<p>Platbu jste zrušili.</p>", await customer.GetPageAsync("/cancelPayment"));
        Assert.Matches("<h1>Čekáme na platbu</h1>\\s*<p>Brána nám ještě nepotvrdila platbu.</p>", await customer.GetPageAsync("/paymentPending"));
    }

    [Fact]
    public async Task Configure_saves_the_fourteen_settings_for_the_chosen_store()
    {
        await using var shop = new Shop();
        // With the first store's scope chosen, the form saves store-level rows for each setting
        // marked to override.
        await shop.UseStoreScopeOfFirstStoreAsync();
        var settings = Settings();
        // ToList copies the keys first, because adding entries while enumerating the dictionary's
        // Keys throws.
        foreach (var name in settings.Keys.ToList())
            settings[name + "_OverrideForStore"] = "true";
        var admin = await ConfigureAsync(shop, settings);

        await shop.WithServicesAsync(services =>
        {
            var rows = services.GetRequiredService<IRepository<Setting>>().Table.Where(s => s.Name.StartsWith("ComgateSettings.")).ToList();
            Assert.Equal(14, rows.Count(s => s.StoreId == 1));
            Assert.Equal("400123", rows.Single(s => s.StoreId == 1 && s.Name == "ComgateSettings.Identifier").Value);
            // The shared row, store 0, keeps the install default because every field was
            // overridden for store 1.
            Assert.Equal("XXXXXX", rows.Single(s => s.StoreId == 0 && s.Name == "ComgateSettings.Identifier").Value);
            return Task.CompletedTask;
        });
        var page = await admin.GetPageAsync(Configure);
        // Each of the fourteen override checkboxes comes back checked, so the page reads the store
        // rows.
        Assert.Equal(14, Regex.Matches(page, "<input type=\"checkbox\" checked=\"checked\"[^>]*name=\"\\w+_OverrideForStore\"").Count);
        Assert.Contains("name=\"Secret\" value=\"fendalia-comgate-demo-secret\"", page);
    }

    [Fact]
    public async Task The_checkout_takes_the_gateway_credentials_of_the_orders_store()
    {
        await using var shop = new Shop();
        await shop.UseStoreScopeOfFirstStoreAsync();
        var settings = Settings();
        // Only the three connection settings are overridden. The shared rows keep the install Url,
        // so the check in CheckoutAsync that the customer lands on the outside server's payment
        // path passes only if the order's store settings are used.
        foreach (var name in new[] { "Identifier", "Secret", "Url" })
            settings[name + "_OverrideForStore"] = "true";
        await ConfigureAsync(shop, settings);

        // The shared settings keep the install defaults; the customer's store has its own.
        await CheckoutAsync(shop);
    }

    [Fact]
    public async Task Install_saves_the_default_settings()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        // There is no ConfigureAsync here, so every value on the page is an install default.
        var page = await admin.GetPageAsync(Configure);
        Assert.Contains("name=\"Identifier\" value=\"XXXXXX\"", page);
        Assert.Contains("name=\"Url\" value=\"https://payments.comgate.cz/v1.0/create\"", page);
        Assert.Matches("<input type=\"checkbox\" checked=\"checked\"[^>]*name=\"IsTest\"", page);
        Assert.Matches("<input type=\"checkbox\" checked=\"checked\"[^>]*name=\"SkipInfo\"", page);
        Assert.Contains("name=\"UrlPaid\" value=\"http://localhost:5000/checkout/completed\"", page);
        Assert.Contains("name=\"UrlCancelled\" value=\"http://localhost:5000/cancelPayment\"", page);
        Assert.Contains("name=\"UrlPending\" value=\"http://localhost:5000/paymentPending\"", page);
        Assert.Contains("name=\"UrlResult\" value=\"http://localhost:5000/handler\"", page);
        // Matches with \s* is used because the textarea's content may begin with whitespace after
        // the tag.
        Assert.Matches("name=\"PendingText\">\\s*Objednávka dokončena.", page);
        Assert.Matches("name=\"MethodDescription\">\\s*Po dokončení objednávky budete přesměrování na stránku platební brány Comgate", page);
    }

    [Fact]
    public async Task The_admin_menu_links_to_the_configuration()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var dashboard = await admin.GetPageAsync("/Admin");
        // The menu gets its own Comgate section, whose Configure link is checked next.
        Assert.Contains("<span class=\"fas fa-credit-card\">Comgate</span>", dashboard);
        Assert.Contains("<a href=\"/Admin/Comgate/Configure\" class=\"fas fa-cog\">Konfigurace</a>", dashboard);
    }
}
