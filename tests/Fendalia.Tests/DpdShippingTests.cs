/*
 * Drives the DPD shipping plug-in end to end through HTTP calls by the admin and the customer,
 * with a fresh Shop in each test. Its pickup.dpd.cz host is mapped to a path on OutsideServers.
 * The usual flow is ConfigureAsync (start the outside servers and save the settings), then
 * ChooseAsync (cart, saved address 1, a DPD option), then PlaceOrderAsync (put that option on
 * order 2 and publish OrderPlacedEvent), then an admin shipment on order 2, which becomes shipment
 * 1. The assertions read admin pages, JSON answers, PDF labels decoded as Latin-1 text, and the
 * log written by the scheduled status task.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Orders;

namespace Fendalia.Tests;

/// <summary>
/// 026: DPD shipping: rates and parcel-shop choice at checkout, shipments, labels, courier pickups
/// and tracking through the DPD GeoAPI (stubs/Outside/Dpd.cs).
/// </summary>
public class DpdShippingTests
{
    /// <summary>
    /// These public option names are matched on checkout pages and combined with SystemName into
    /// the shippingoption value "{name}___{SystemName}".
    /// </summary>
    private const string PickupOption = "DPD - výdejní místa (CZ)";
    private const string AddressOption = "DPD - balík na adresu (CZ)";
    private const string SystemName = "Fendalia.Plugin.Shipping.DPD";

    /// <summary>
    /// The extra configuration pair maps the host pickup.dpd.cz to the /dpd/pickup path on the
    /// outside server.
    /// </summary>
    private static Shop NewShop() => new(("OutgoingHosts:pickup.dpd.cz", OutsideServers.Address + "/dpd/pickup"));

    /// <summary>
    /// Decimal values use a comma ("0,3"), as the Czech admin form expects. Tests pass a wrong or
    /// empty apiKey to reach the refused and fallback paths.
    /// </summary>
    private static Dictionary<string, string> Settings(string apiKey = "dpd-demo-key") => new()
    {
        ["ShippingEnabled"] = "true", ["GeoApiURL"] = OutsideServers.Address + "/dpd/geoapi/v1", ["ClientNumber"] = "99900123",
        ["ApiKey"] = apiKey, ["DefaultWeight"] = "1", ["DefaultLength"] = "0,3", ["DefaultWidth"] = "0,3", ["DefaultHeight"] = "0,3",
        ["CheckoutWidget"] = "0", ["LabelFormatId"] = "0", ["LabelsPerPage"] = "4", ["LabelsOffset"] = "1", ["DefaultWarehouseId"] = "1"
    };

    /// <summary>
    /// Starts the outside servers before any save. A null settings argument saves the defaults from
    /// Settings().
    /// </summary>
    private static async Task<Browser> ConfigureAsync(Shop shop, Dictionary<string, string>? settings = null)
    {
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync("/Admin/DPD/Configure", settings ?? Settings());
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    /// <summary>
    /// The customer puts the product in the cart and goes through the address steps to the
    /// shipping-method step; returns that page.
    /// </summary>
    private static async Task<string> ToShippingMethodAsync(Browser customer, int productId = 3, int quantity = 1)
    {
        // Only ids 3 and 1 are used: 3 posts from the /celovka-usb-c page, and any other id posts
        // from the backpack page.
        var product = productId == 3 ? "/celovka-usb-c" : "/horsky-batoh-30-l";
        // The quantity is posted to the add-to-cart action for that product id. Because the cart
        // is never emptied, repeated calls add up.
        var added = await customer.PostFormAsync(product, new() { ["quantity"] = quantity.ToString() }, $"/addproducttocart/details/{productId}/1");
        Assert.Equal(HttpStatusCode.OK, added.StatusCode);
        // Both address steps choose saved address 1. The response of the shipping-address step is
        // the shipping-method page that is returned.
        await customer.PostFormAsync("/checkout/billingaddress", new() { ["addressId"] = "1" }, "/checkout/selectbillingaddress");
        var shipping = await customer.PostFormAsync("/checkout/shippingaddress", new() { ["addressId"] = "1" }, "/checkout/selectshippingaddress");
        return await shipping.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Saves the parcel shop as dpd-shipping.js does: by its id, the other fields the model asks
    /// for sent as '-'.
    /// </summary>
    private static Task<HttpResponseMessage> SavePickupPointAsync(Browser customer, string id) =>
        customer.PostFormAsync("/checkout/shippingmethod", new()
        {
            ["Id"] = id, ["CarrierPickupPointId"] = id, ["Name"] = id, ["Street"] = "-", ["City"] = "-", ["Zip"] = "-",
            ["FormattedAddress"] = id, ["Country"] = "CZ", ["IsPickupPoint"] = "true"
        }, "/DPDCheckout/SavePickupPoint");

    /// <summary>
    /// The customer chooses the option on the shipping-method step, as dpd-shipping.js does:
    /// a parcel shop by its id for a pickup option, else the shipping address.
    /// </summary>
    private static async Task ChooseAsync(Browser customer, string option, string? parcelShop = null, int productId = 3, int quantity = 1)
    {
        await ToShippingMethodAsync(customer, productId, quantity);
        // With a parcel shop, its id is saved as the pickup point. Without one, the shipping
        // address is saved as the point, and the JSON reply must report success.
        if (parcelShop != null)
            Assert.Equal(HttpStatusCode.OK, (await SavePickupPointAsync(customer, parcelShop)).StatusCode);
        else
            Assert.Contains("\"success\":true", await customer.GetPageAsync("/DPDCheckout/SaveShippingAddressAsPickupPoint"));
        // The option is posted in the same name___system-name form the checkout renders. Ending up
        // on the payment-method step shows that the choice was accepted.
        var chosen = await customer.PostFormAsync("/checkout/shippingmethod", new() { ["shippingoption"] = $"{option}___{SystemName}" });
        Assert.Equal("/checkout/paymentmethod", chosen.RequestMessage!.RequestUri!.AbsolutePath);
    }

    /// <summary>
    /// The customer's order 2 placed with the chosen DPD option, as the confirm step does it:
    /// shipping method and rate on the order, then OrderPlacedEvent.
    /// </summary>
    private static Task PlaceOrderAsync(Shop shop, string option, decimal rate) => shop.WithServicesAsync(async services =>
    {
        // Order 2 must already exist for the customer. The rate goes into OrderShippingInclTax and
        // is also added to OrderTotal, so the total stays consistent.
        var order = (await services.GetRequiredService<IOrderService>().GetOrderByIdAsync(2))!;
        order.ShippingMethod = option;
        order.ShippingRateComputationMethodSystemName = SystemName;
        order.OrderShippingInclTax = rate;
        order.OrderTotal += rate;
        await services.GetRequiredService<IOrderService>().UpdateOrderAsync(order);
        // Publishing the event is what links the DPD choice to the order: the admin DPD panel for
        // order 2 only has data after this step.
        await services.GetRequiredService<IEventPublisher>().PublishAsync(new OrderPlacedEvent(order));
    });

    /// <summary>
    /// A DPD order (2) with its shipment added by the admin, which sends it to DPD; returns the
    /// shipment details page.
    /// </summary>
    private static async Task<string> ShipAsync(Shop shop, Browser admin, string option = AddressOption, string? parcelShop = null)
    {
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        await ChooseAsync(customer, option, parcelShop);
        // The rates are the checkout prices: 72 for the pickup option and 230 for the address
        // option.
        await PlaceOrderAsync(shop, option, parcelShop != null ? 72 : 230);
        // No tracking number is posted. For a DPD order, adding the shipment sends it to DPD, and
        // the tracking number comes back from there.
        var added = await admin.PostFormAsync("/Admin/Order/AddShipment/2", new() { ["OrderId"] = "2" });
        return await added.Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task Install_adds_the_shipping_options_the_status_task_and_the_two_admin_menu_entries_and_uninstall_removes_the_task()
    {
        await using var shop = NewShop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var dashboard = await admin.GetPageAsync("/Admin");
        Assert.Contains("<a href=\"/Admin/DPDShipmentManagement/List\" class=\"fas fa-shipping-fast\">DPD zásilky</a>", dashboard);
        Assert.Contains("<a href=\"/Admin/DPD/Configure\" class=\"fas fa-cog\">Konfigurace</a>", dashboard);
        Assert.Contains("DPD - shipment status sync", await admin.GetPageAsync("/Admin/ScheduleTask/List"));
        var configure = await admin.GetPageAsync("/Admin/DPD/Configure");
        // Install seeds exactly four shipping options, each with an Edit link on the configure
        // page.
        Assert.Equal(4, Regex.Matches(configure, "/Admin/DPDShippingOption/Edit/").Count);
        Assert.Contains("Česko - maximální balík na adresu (do 31,5kg)", configure);

        // After uninstall the status task must be gone. After reinstall it must appear exactly
        // once.
        await admin.PostFormAsync("/Admin/Plugin/List", new() { ["systemName"] = SystemName }, "/Admin/Plugin/Uninstall");
        Assert.DoesNotContain("DPD - shipment status sync", await admin.GetPageAsync("/Admin/ScheduleTask/List"));
        await admin.PostFormAsync("/Admin/Plugin/List", new() { ["systemName"] = SystemName }, "/Admin/Plugin/Install");
        Assert.Single(Regex.Matches(await admin.GetPageAsync("/Admin/ScheduleTask/List"), "DPD - shipment status sync"));
        // The seeded options outlive the uninstall and are not seeded twice.
        Assert.Equal(4, Regex.Matches(await admin.GetPageAsync("/Admin/DPD/Configure"), "/Admin/DPDShippingOption/Edit/").Count);
    }

    [Fact]
    public async Task The_admin_saves_the_configuration_and_tests_the_connection()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        var page = await admin.GetPageAsync("/Admin/DPD/Configure");
        Assert.Contains("value=\"99900123\"", page);
        // The antiforgery token is scraped from the configure page because TestConnection is
        // posted directly, outside any form helper.
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        // Each call reuses that token, and the plug-in tests whatever settings are saved at that
        // moment.
        var test = () => admin.PostAsync("/Admin/DPD/TestConnection", new FormUrlEncodedContent(new Dictionary<string, string> { ["__RequestVerificationToken"] = token }));

        var ok = await test();
        Assert.True(ok.GetProperty("success").GetBoolean());
        Assert.Equal("Spojení s DPD GeoAPI funguje.", ok.GetProperty("result").GetString());

        // A saved wrong key makes the GeoAPI refuse, and the reply reports failure with the
        // refusal text.
        await ConfigureAsync(shop, Settings("wrong-key"));
        var refused = await test();
        Assert.False(refused.GetProperty("success").GetBoolean());
        Assert.Equal("DPD GeoAPI odmítlo API klíč.", refused.GetProperty("result").GetString());

        var settings = Settings();
        // With an empty customer number the reply names the missing number.
        settings["ClientNumber"] = "";
        await ConfigureAsync(shop, settings);
        Assert.Equal("Není vyplněno číslo zákazníka (DSW).", (await test()).GetProperty("result").GetString());
    }

    [Fact]
    public async Task The_checkout_offers_the_lightest_fitting_DPD_tier_with_its_scripts()
    {
        await using var shop = NewShop();
        await ConfigureAsync(shop);
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        var page = await ToShippingMethodAsync(customer);
        // The radio value must be in the name___system-name form that ChooseAsync posts.
        Assert.Contains($"value=\"{PickupOption}___{SystemName}\"", page);
        Assert.Contains($"{PickupOption} (72,00)", page);
        Assert.Contains($"{AddressOption} (230,00)", page);
        Assert.Contains($"<script src=\"/Plugins/{SystemName}/Presentation/Scripts/dpd-shipping.js\"></script>", page);
        Assert.Contains($"window.dpdIconUrl = \"/Plugins/{SystemName}/Resources/dpdThumb.png\";", page);
        // The script that the page references must actually be served.
        Assert.Equal(HttpStatusCode.OK, (await customer.GetAsync($"/Plugins/{SystemName}/Presentation/Scripts/dpd-shipping.js")).StatusCode);
    }

    [Fact]
    public async Task Rates_follow_the_parcel_size_the_lightest_tier_and_the_shipping_switch()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        // Two backpacks make a 1.2 m long parcel of 2.4 kg: too long for the pickup options, and of
        // the address options only the 5 kg tier is offered, not the 31.5 kg one.
        var longParcel = await ToShippingMethodAsync(customer, 1, 2);
        Assert.DoesNotContain(PickupOption, longParcel);
        Assert.Contains($"{AddressOption} (230,00)", longParcel);
        // No second address option priced 410,00 may be listed: only the lightest fitting tier
        // appears.
        Assert.DoesNotContain("(410,00)", longParcel);

        // 30 backpacks (36 kg) exceed every capped option: an option without a max weight is offered.
        await admin.PostFormAsync("/Admin/DPDShippingOption/Create", new()
        {
            ["InternalName"] = "Česko - paleta", ["PublicName"] = "DPD - paleta (CZ)", ["TargetCountryIso2"] = "CZ", ["Price"] = "990", ["Enabled"] = "true"
        });
        // 28 more backpacks on top of the 2 already in the cart make 30 × 1.2 kg = 36 kg, which
        // only the new option without a max weight accepts.
        var heavy = await ToShippingMethodAsync(customer, 1, 28);
        Assert.Contains("DPD - paleta (CZ) (990,00)", heavy);
        // Every capped address option drops out at 36 kg.
        Assert.DoesNotContain(AddressOption, heavy);
        // A product of the admin pages has no weight: it counts the default 1 kg beside the backpacks.
        await admin.PostFormAsync("/Admin/Product/Create", new() { ["Name"] = "Skladová paleta", ["Price"] = "4900", ["Published"] = "true" });
        // Product 4 is added alongside the backpacks; its missing weight counts as the default 1
        // kg, so the cart weighs 37 kg.
        await customer.PostFormAsync("/horsky-batoh-30-l", new() { ["quantity"] = "1" }, "/addproducttocart/details/4/1");
        // Even one more product leaves the capped address options off the page.
        Assert.DoesNotContain(AddressOption, await customer.GetPageAsync("/checkout/shippingmethod"));

        var settings = Settings();
        // Leaving ShippingEnabled out of the form saves it as off, as an unchecked checkbox would.
        settings.Remove("ShippingEnabled");
        await ConfigureAsync(shop, settings);
        // With shipping switched off, the shipping-method page shows the plug-in's disabled
        // message instead of DPD rates.
        Assert.Contains("DPD shipping is disabled", await customer.GetPageAsync("/checkout/shippingmethod"));
    }

    [Fact]
    public async Task The_admin_creates_edits_duplicates_and_deletes_a_shipping_option()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        // The same dictionary is reused for the edit, duplicate and delete posts; the edit adds Id
        // to it.
        var option = new Dictionary<string, string>
        {
            ["InternalName"] = "Slovensko - výdejní místa", ["PublicName"] = "DPD - výdejní místa (SK)", ["PublicDescription"] = "Na výdejní místo.",
            ["TargetCountryIso2"] = "SK", ["Price"] = "99,50", ["MaxWeight"] = "10", ["DisplayOrder"] = "5", ["Enabled"] = "true",
            ["PickupPoint"] = "true", ["AllowBoxDelivery"] = "false"
        };
        var created = await admin.PostFormAsync("/Admin/DPDShippingOption/Create", option);
        Assert.Contains("Slovensko - výdejní místa", await created.Content.ReadAsStringAsync());
        // Reads the public option types as an anonymous visitor, keyed by the public option name.
        var types = await customerOptionTypesAsync();
        Assert.False(types.GetProperty("DPD - výdejní místa (SK)").GetProperty("allowBoxDelivery").GetBoolean());
        Assert.Equal("SK", types.GetProperty("DPD - výdejní místa (SK)").GetProperty("countryIso2").GetString());

        // The new option is taken to be the one with the highest id among the Edit links.
        var id = Regex.Matches(await admin.GetPageAsync("/Admin/DPD/Configure"), "/Admin/DPDShippingOption/Edit/(\\d+)").Select(m => int.Parse(m.Groups[1].Value)).Max();
        option["Id"] = id.ToString();
        option["AllowBoxDelivery"] = "true";
        option["Price"] = "105";
        // The edit changes box delivery to true and the price to 105. Both changes must show on
        // the admin page and in the public option types.
        await admin.PostFormAsync($"/Admin/DPDShippingOption/Edit/{id}", option, "/Admin/DPDShippingOption/Edit");
        Assert.Contains("value=\"105", await admin.GetPageAsync($"/Admin/DPDShippingOption/Edit/{id}"));
        Assert.True((await customerOptionTypesAsync()).GetProperty("DPD - výdejní místa (SK)").GetProperty("allowBoxDelivery").GetBoolean());

        var duplicated = await admin.PostFormAsync($"/Admin/DPDShippingOption/Edit/{id}", option, "/Admin/DPDShippingOption/Duplicate");
        Assert.Contains("Způsob dopravy byl zkopírován.", await duplicated.Content.ReadAsStringAsync());
        // 4 seeded options, plus the created one, plus its copy, make 6. The delete then leaves 5.
        Assert.Equal(6, Regex.Matches(await admin.GetPageAsync("/Admin/DPD/Configure"), "/Admin/DPDShippingOption/Edit/").Count);

        await admin.PostFormAsync($"/Admin/DPDShippingOption/Edit/{id}", option, "/Admin/DPDShippingOption/Delete");
        Assert.Equal(5, Regex.Matches(await admin.GetPageAsync("/Admin/DPD/Configure"), "/Admin/DPDShippingOption/Edit/").Count);

        // A local function, so each call reads the current options through a fresh anonymous
        // browser.
        async Task<System.Text.Json.JsonElement> customerOptionTypesAsync() =>
            System.Text.Json.JsonDocument.Parse(await shop.Browse().GetPageAsync("/DPDCheckout/GetDpdOptionTypes")).RootElement;
    }

    [Fact]
    public async Task Placing_the_order_links_the_customers_DPD_choice_with_the_parcel_data()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        await ChooseAsync(customer, AddressOption);
        await PlaceOrderAsync(shop, AddressOption, 230);
        // The panel for order 2 shows the receiver and address from the order, the 230 rate, CZK
        // and a weight starting with 1.
        var panel = await admin.GetPageAsync("/Admin/DPDShipment/_ShipmentConfigurationDPD?orderId=2");
        Assert.Contains("<td>Jan Novák</td>", panel);
        Assert.Contains("<td>Kounicova 12, Brno, 602 00</td>", panel);
        Assert.Contains("id=\"DPDShippingPrice\" name=\"DPDShippingPrice\" value=\"230", panel);
        Assert.Contains("name=\"DPDCurrency\" value=\"CZK\"", panel);
        Assert.Contains("name=\"DPDWeight\" value=\"1", panel);
        // Order 1 is not shipped by DPD: no panel.
        Assert.Equal("", await admin.GetPageAsync("/Admin/DPDShipment/_ShipmentConfigurationDPD?orderId=1"));
    }

    [Fact]
    public async Task The_parcel_weight_of_an_order_placed_at_the_checkout_counts_every_unit()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        // Two backpacks of 1.2 kg, paid and confirmed at the checkout.
        await ChooseAsync(customer, AddressOption, productId: 1, quantity: 2);
        // Pays with the QR payment method, so the confirm step can place a real order instead of
        // using PlaceOrderAsync.
        await customer.PostFormAsync("/checkout/paymentmethod", new() { ["paymentmethod"] = "Fendalia.Plugin.Payments.QRPayment" });
        // The confirm step redirects to a page whose last URL segment is the new order's id.
        var orderId = (await customer.PostFormAsync("/checkout/confirm", new())).RequestMessage!.RequestUri!.Segments.Last();
        // 2 × 1.2 kg = 2.40, shown with a comma: every unit counts, not one per line.
        Assert.Contains("name=\"DPDWeight\" value=\"2,40\"", await admin.GetPageAsync($"/Admin/DPDShipment/_ShipmentConfigurationDPD?orderId={orderId}"));
    }

    [Fact]
    public async Task A_shipment_added_to_a_DPD_order_is_sent_to_DPD_and_tracked()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        // The admin shipment page for order 2 loads the DPD add-shipment script before any DPD
        // choice is made.
        Assert.Contains($"/Plugins/{SystemName}/Presentation/Scripts/dpd-addshipment.js", await admin.GetPageAsync("/Admin/Order/AddShipment/2"));
        var page = await ShipAsync(shop, admin);

        var number = TrackingNumber(page);
        // The test expects 14 digits starting with 138.
        Assert.Matches("^138\\d{11}$", number);
        // The tracking URL shown is built from that number.
        Assert.Contains($"<td id=\"tracking-url\">https://tracking.dpd.de/status/cs_CZ/parcel/{number}</td>", page);
        Assert.Contains("The shipment was sent to DPD to proccess the request.", page);
        Assert.Contains("href=\"/Admin/DPDShipment/PrintLabel?shipmentId=1\"", page);
        // Sending the shipment moves order 2 to Processing.
        Assert.Contains("<td id=\"order-status\">Processing</td>", await admin.GetPageAsync("/Admin/Order/Edit/2"));

        var label = await admin.GetAsync("/Admin/DPDShipment/PrintLabel?shipmentId=1");
        Assert.Equal("application/pdf", label.Content.Headers.ContentType!.MediaType);
        // Latin-1 turns each byte into one character, so text strings in the PDF, such as "(To:
        // Jan Novak)" without diacritics, can be searched as plain text.
        var pdf = Pdf(await label.Content.ReadAsByteArrayAsync());
        Assert.Contains($"(Parcel {number})", pdf);
        Assert.Contains("(To: Jan Novak)", pdf);
        Assert.Contains(", 602 00 Brno, CZE)", pdf);

        // The tracker reads the events kept here, with the country of the delivery address.
        await shop.WithServicesAsync(async services =>
        {
            // Loads the shipping plug-in by system name and asks its tracker for the events of
            // shipment 1.
            var plugin = await services.GetRequiredService<global::Nop.Services.Shipping.IShippingPluginManager>().LoadPluginBySystemNameAsync(SystemName);
            var shipment = await services.GetRequiredService<global::Nop.Services.Shipping.IShipmentService>().GetShipmentByIdAsync(1);
            // Exactly one event is expected, with the delivery country CZ and the
            // OrderCreatedByDPD status.
            var shipmentEvent = Assert.Single(await (await plugin!.GetShipmentTrackerAsync()).GetShipmentEventsAsync(number, shipment));
            Assert.Equal("CZ", shipmentEvent.CountryCode);
            Assert.Equal("OrderCreatedByDPD", shipmentEvent.Status);
        });

        // A shipment of an order shipped otherwise gets no DPD button and is not sent.
        var other = await admin.PostFormAsync("/Admin/Order/AddShipment/1", new() { ["OrderId"] = "1", ["TrackingNumber"] = "X1" });
        // Order 1 is not shipped by DPD: its shipment keeps the tracking number the admin typed
        // and gets no label link.
        var otherPage = await other.Content.ReadAsStringAsync();
        Assert.Equal("X1", TrackingNumber(otherPage));
        Assert.DoesNotContain("PrintLabel", otherPage);
    }

    [Fact]
    public async Task The_admin_edits_the_parcel_before_the_shipment_is_sent()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        await ChooseAsync(customer, AddressOption);
        await PlaceOrderAsync(shop, AddressOption, 230);

        // The DPD parcel data is saved for order 2 before any shipment exists; the shipment added
        // later uses it.
        var saved = await admin.PostFormAsync("/Admin/Order/AddShipment/2", new()
        {
            ["OrderId"] = "2", ["DPDWeight"] = "2,5", ["DPDUseCashOnDelivery"] = "true", ["DPDCashOnDeliveryAmount"] = "500", ["DPDCurrency"] = "CZK",
            ["DPDShippingPrice"] = "230", ["DPDSpecifyDimensions"] = "true", ["DPDLength"] = "400", ["DPDWidth"] = "300", ["DPDHeight"] = "200", ["DPDNote"] = "Křehké"
        }, "/Admin/DPDShipment/SaveDpdShipmentData");
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        var panel = await admin.GetPageAsync("/Admin/DPDShipment/_ShipmentConfigurationDPD?orderId=2");
        Assert.Contains("name=\"DPDWeight\" value=\"2,5", panel);
        Assert.Contains("name=\"DPDLength\" value=\"400", panel);
        // The saved amount, not the order total (879).
        Assert.Contains("name=\"DPDCashOnDeliveryAmount\" value=\"500,00\"", panel);

        // Adding the shipment sends it with the saved weight and cash-on-delivery data; the label
        // below must show them.
        await admin.PostFormAsync("/Admin/Order/AddShipment/2", new() { ["OrderId"] = "2" });
        var pdf = Pdf(await (await admin.GetAsync("/Admin/DPDShipment/PrintLabel?shipmentId=1")).Content.ReadAsByteArrayAsync());
        // On the label the weight has three decimals with a dot, and Ref is the order id 2.
        Assert.Contains("(Weight: 2.500 kg   Ref: 2)", pdf);
        Assert.Contains("(COD: 500.00 CZK)", pdf);
    }

    [Fact]
    public async Task Without_the_API_settings_the_label_falls_back_to_the_packaging_slip()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        await ShipAsync(shop, admin);
        var settings = Settings();
        settings["ApiKey"] = "";
        // The shipment is sent first and only afterwards is the API key cleared, so printing the
        // label has no API access.
        await ConfigureAsync(shop, settings);

        var slip = await admin.GetAsync("/Admin/DPDShipment/PrintLabel?shipmentId=1");
        // Printing then ends on the packaging-slip action instead of a DPD label.
        Assert.Equal("/Admin/Order/PdfPackagingSlip", slip.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("(Packaging slip - shipment 1)", Pdf(await slip.Content.ReadAsByteArrayAsync()));
    }

    [Fact]
    public async Task A_parcel_shop_chosen_at_checkout_is_looked_up_and_the_parcel_goes_there()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        // Ships order 2 to parcel shop CZ10001 at the pickup rate of 72.
        var page = await ShipAsync(shop, admin, PickupOption, "CZ10001");
        Assert.NotEmpty(TrackingNumber(page));
        Assert.Contains("(Pickup point: CZ10001)", Pdf(await (await admin.GetAsync("/Admin/DPDShipment/PrintLabel?shipmentId=1")).Content.ReadAsByteArrayAsync()));

        // The parcel shop's name and address come from the lookup, not from the browser.
        var list = await admin.GetPageAsync("/Admin/DPDShipmentManagement/List?Receiver=Trafika");
        // The browser sent only the id as the shop's name, so finding one row by this receiver
        // name shows that the name came from the lookup.
        Assert.Single(Regex.Matches(list, "name=\"selectedIds\""));
    }

    [Fact]
    public async Task Deleting_the_shipment_rolls_the_order_back_so_it_can_be_sent_again()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        var first = TrackingNumber(await ShipAsync(shop, admin));

        // Deletes shipment 1 through the admin shipment details page.
        var deleted = await admin.PostFormAsync("/Admin/Order/ShipmentDetails/1", new() { ["id"] = "1" }, "/Admin/Order/DeleteShipment");
        var orderPage = await deleted.Content.ReadAsStringAsync();
        // DPD keeps the parcel, so the page tells the admin to cancel it in the DPD client
        // section.
        Assert.Contains("DPD: Zásilku je zapotřebí zrušit v klientské sekci", orderPage);
        // The order goes back to Pending, so a new shipment can be added.
        Assert.Contains("<td id=\"order-status\">Pending</td>", orderPage);

        var again = await admin.PostFormAsync("/Admin/Order/AddShipment/2", new() { ["OrderId"] = "2" });
        var second = TrackingNumber(await again.Content.ReadAsStringAsync());
        Assert.NotEmpty(second);
        // The second send gets a new tracking number.
        Assert.NotEqual(first, second);
    }

    [Fact]
    public async Task The_shipment_list_prints_labels_orders_and_cancels_the_courier_pickup()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        var number = TrackingNumber(await ShipAsync(shop, admin));
        var list = await admin.GetPageAsync("/Admin/DPDShipmentManagement/List");
        // The shipment's id is taken from its checkbox in the list, as the bulk actions expect.
        var id = Regex.Match(list, "name=\"selectedIds\" value=\"(\\d+)\"").Groups[1].Value;
        Assert.Contains("The shipment was sent to DPD to proccess the request.", list);
        var selected = new Dictionary<string, string> { ["selectedIds"] = id };

        var labels = await admin.PostFormAsync("/Admin/DPDShipmentManagement/List", new(selected), "/Admin/DPDShipmentManagement/BulkPrintLabels");
        Assert.Equal("application/pdf", labels.Content.Headers.ContentType!.MediaType);
        Assert.Contains($"(Parcel {number})", Pdf(await labels.Content.ReadAsByteArrayAsync()));

        var ordered = await (await admin.PostFormAsync("/Admin/DPDShipmentManagement/List", new(selected), "/Admin/DPDShipmentManagement/BulkOrderPickup")).Content.ReadAsStringAsync();
        // The test expects the pickup id as six digits starting with 5, in its own table cell.
        var pickupId = Regex.Match(ordered, "<td>(5\\d{5})</td>").Groups[1].Value;
        Assert.NotEmpty(pickupId);
        // A second order for the same shipment is not sent.
        var again = await (await admin.PostFormAsync("/Admin/DPDShipmentManagement/List", new(selected), "/Admin/DPDShipmentManagement/BulkOrderPickup")).Content.ReadAsStringAsync();
        // A second order for the same shipment shows the same pickup id; no new one is created.
        Assert.Contains($"<td>{pickupId}</td>", again);

        var cancelled = await (await admin.PostFormAsync("/Admin/DPDShipmentManagement/List", new(selected), "/Admin/DPDShipmentManagement/BulkCancelPickup")).Content.ReadAsStringAsync();
        // After cancelling, the pickup id no longer appears in the list.
        Assert.DoesNotContain($"<td>{pickupId}</td>", cancelled);
    }

    [Fact]
    public async Task The_status_task_records_each_new_DPD_event_once_and_counts_the_changed_shipments()
    {
        await using var shop = NewShop();
        var admin = await ConfigureAsync(shop);
        // An earlier shipment that DPD no longer knows: its tracking call fails, and the run goes on.
        await shop.WithServicesAsync(async services =>
        {
            // The plug-in's DPDShipment type is found by name among the loaded assemblies and
            // filled through reflection. Status is parsed with its own enum type.
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType($"{SystemName}.Core.Domain.DPDShipment")).First(t => t != null)!;
            var row = Activator.CreateInstance(type)!;
            foreach (var (name, value) in new Dictionary<string, object> { ["ShipmentId"] = 99, ["OrderId"] = 99, ["CarrierShipmentId"] = "6999999" })
                type.GetProperty(name)!.SetValue(row, value);
            type.GetProperty("Status")!.SetValue(row, Enum.Parse(type.GetProperty("Status")!.PropertyType, "OrderCreatedByDPD"));
            // The repository is resolved as IRepository<> closed over that type and called
            // dynamically to insert the row.
            dynamic repository = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(type));
            await repository.InsertAsync((dynamic)row, true);
        });
        await ShipAsync(shop, admin);
        // The id of the status task, posted to RunNow.
        var task = await shop.TaskIdAsync("UpdateDpdShipmentStatusesTask");
        // Runs the task now and checks the done message. It then finds the latest log entry
        // containing "Shipment tracking sync finished" and checks its updated count before
        // returning shipment 1's details page.
        async Task<string> RunAsync(int updated)
        {
            var run = await admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = task }, "/Admin/ScheduleTask/RunNow");
            Assert.Contains("DPD - shipment status sync: done", await run.Content.ReadAsStringAsync());
            await shop.WithServicesAsync(services =>
            {
                // Last throws if no finished entry was logged, so a run that never finishes fails
                // here.
                var finished = services.GetRequiredService<IRepository<Log>>().Table.Last(l => l.ShortMessage.Contains("Shipment tracking sync finished"));
                Assert.Contains($"Updated {updated} shipment(s)", finished.ShortMessage);
                return Task.CompletedTask;
            });
            return await admin.GetPageAsync("/Admin/Order/ShipmentDetails/1");
        }

        // The first run records the received event once and counts one shipment; shipment 99's
        // failing call does not stop the run.
        Assert.Single(Regex.Matches(await RunAsync(1), "Shipment data received by DPD"));
        // The second run finds nothing new: 0 updated, and the event is still listed once.
        Assert.Single(Regex.Matches(await RunAsync(0), "Shipment data received by DPD"));
        // Printing the label makes a new DPD event, so the third run counts one shipment again and
        // records it.
        await admin.GetAsync("/Admin/DPDShipment/PrintLabel?shipmentId=1");
        Assert.Contains("<td>Label printed</td><td>02</td>", await RunAsync(1));
    }

    /// <summary>
    /// Returns an empty string when the page has no tracking-number cell, because an unmatched
    /// group's Value is empty.
    /// </summary>
    private static string TrackingNumber(string shipmentPage) =>
        Regex.Match(shipmentPage, "<td id=\"tracking-number\">([^<]*)</td>").Groups[1].Value;

    private static string Pdf(byte[] bytes) => Encoding.Latin1.GetString(bytes);
}
