/*
 * Exercises the shop's Packeta shipping module end to end, through HTTP requests made as the admin
 * and as the customer and through direct repository access. Each test builds its own Shop, saves
 * the module configuration first, and that step also makes sure the outside servers answer.
 * Helpers then bring the checkout to the shipping method step, post a pickup point the way the
 * checkout script does, insert an order and publish OrderPlacedEvent, and add a shipment through
 * the Packeta panel and then the shipment form. The module's own tables are read by reflection in
 * RowsAsync, because its entity types are found only at run time. Row statuses are compared by the
 * enum member's name.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Core.Events;

namespace Fendalia.Tests;

/// <summary>
/// 028: Packeta shipping against the Packeta stand-in (stubs/Outside/Packeta.cs, SOAP over https):
/// rates at checkout, the pickup point the widget posts, parcels created and cancelled with the
/// shipments, labels, courier pickups, the status sync and the admin pages. The widget itself is a
/// browser script of Packeta's; the tests post what packeta-shipping.js posts once a point is picked.
/// </summary>
public class PacketaShippingTests
{
    /// <summary>
    /// The module's system name is used as the order's rate computation method, as the suffix of
    /// checkout option values ("name___system"), in the plugin install and uninstall posts, and in
    /// the script paths the pages must reference.
    /// </summary>
    private const string SystemName = "Fendalia.Plugin.Shipping.Packeta";
    /// <summary>
    /// Option names are matched exactly, both on the checkout page and as Order.ShippingMethod. An
    /// order only gets linked when its method equals one of the module's option names, so renaming
    /// a seeded option breaks these tests.
    /// </summary>
    private const string PickupOption = "Zásilkovna - osobní odběr (CZ)";
    private const string HomeOption = "Zásilkovna - balík na adresu (CZ)";

    /// <summary>
    /// Returns a fresh dictionary on each call, so tests can change single keys without touching
    /// other tests. Decimals use a comma, as the other form posts here do. The warehouse map leaves
    /// warehouse 2 without a Packeta address id and maps warehouse 1, which is also the default, to
    /// 1001. The only parameter is deleteOnCancel, which one test sets to "false".
    /// </summary>
    private static Dictionary<string, string> Configuration(string deleteOnCancel = "true") => new()
    {
        ["ShippingEnabled"] = "true", ["ApiUrl"] = OutsideServers.HttpsAddress + "/packeta/soap", ["ApiKey"] = "packeta-demo-key",
        ["ApiPassword"] = "packeta-demo-password", ["ShopIdentifier"] = "fendalia", ["DefaultWeight"] = "1", ["DefaultHeight"] = "0,3",
        ["DefaultWidth"] = "0,3", ["DefaultLength"] = "0,3", ["DefaultCountryId"] = "1", ["UseDimensions"] = "true",
        ["DeleteOnCancel"] = deleteOnCancel, ["LabelFormat"] = "A6_A4", ["CashOnDeliveryPaymentMethod"] = "", ["CheckoutWidget"] = "0",
        ["Warehouses[0].WarehouseId"] = "2", ["Warehouses[0].PacketaAddressId"] = "",
        ["Warehouses[1].WarehouseId"] = "1", ["Warehouses[1].PacketaAddressId"] = "1001", ["DefaultWarehouseId"] = "1"
    };

    /// <summary>
    /// Saves the given configuration, or the default one, as the admin and returns that signed-in
    /// admin browser for further requests.
    /// </summary>
    private static async Task<Browser> ConfigureAsync(Shop shop, Dictionary<string, string>? configuration = null)
    {
        // Runs first so that the Packeta API URL saved below points at a server that answers.
        // Every API call a test triggers later depends on it.
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync("/Admin/Packeta/Configure", configuration ?? Configuration());
        // Checks the saved-settings notice, so a rejected configuration fails the test here rather
        // than in a later, harder-to-read assertion.
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    /// <summary>
    /// The customer's cart with the backpack (1,2 kg) and the address book's Brno address chosen for
    /// billing and shipping: the checkout's shipping method step.
    /// </summary>
    private static async Task<Browser> CustomerAtShippingMethodAsync(Shop shop)
    {
        // Signs in the seeded customer. The order inserted later uses customer id 2, which the
        // widget test also reads as this customer.
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 1);
        // Address book entry 1 is chosen for billing by posting to the select action from the
        // billing page. The shipping step below does the same, so both steps are done before the
        // shipping methods are listed.
        await customer.PostFormAsync("/checkout/billingaddress", new() { ["addressId"] = "1" }, "/checkout/selectbillingaddress");
        await customer.PostFormAsync("/checkout/shippingaddress", new() { ["addressId"] = "1" }, "/checkout/selectshippingaddress");
        return customer;
    }

    /// <summary>
    /// What packeta-shipping.js posts when the widget hands it a pickup point.
    /// </summary>
    private static async Task SavePickupPointAsync(Browser customer, string id = "1001", string isPickupPoint = "true") =>
        Assert.True((await customer.PostAsync("/PacketaCheckout/SavePickupPoint", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Id"] = id, ["Name"] = "Praha 1, Vodičkova 14 (Papírnictví U Nováků)", ["Street"] = "Vodičkova 14", ["City"] = "Praha",
            ["Zip"] = "11000", ["Country"] = "CZ", ["CarrierId"] = "0", ["CarrierPickupPointId"] = "",
            ["FormattedAddress"] = "Praha 1, Vodičkova 14, Praha", ["IsPickupPoint"] = isPickupPoint
        }))).GetProperty("success").GetBoolean());

    /// <summary>
    /// Places the customer's order (backpack, 1 890 + 64 shipping) as the program's checkout places it:
    /// stored, then OrderPlacedEvent, with a payment method the program itself does not offer
    /// (cash on delivery).
    /// </summary>
    private static async Task<int> PlaceOrderAsync(Shop shop, string shippingMethod, string paymentMethod = "Payments.CashOnDelivery")
    {
        // Captured by the closure, because WithServicesAsync only returns a Task.
        var orderId = 0;
        await shop.WithServicesAsync(async services =>
        {
            // The totals are consistent: subtotal 1890 plus shipping 64 gives the OrderTotal of
            // 1954, which later becomes the cash-on-delivery amount. ShippingMethod must equal an
            // option name and the rate method must be SystemName, or the module leaves the order
            // unlinked.
            var order = new Order
            {
                OrderGuid = Guid.NewGuid(), StoreId = 1, CustomerId = 2, BillingAddressId = 1, ShippingAddressId = 1,
                OrderStatus = OrderStatus.Pending, PaymentStatus = PaymentStatus.Pending, ShippingStatus = ShippingStatus.NotYetShipped,
                PaymentMethodSystemName = paymentMethod, CustomerCurrencyCode = "CZK", CurrencyRate = 1, OrderSubtotalInclTax = 1890,
                OrderShippingInclTax = 64, OrderTotal = 1954, ShippingMethod = shippingMethod,
                ShippingRateComputationMethodSystemName = SystemName, CreatedOnUtc = DateTime.UtcNow
            };
            var orders = services.GetRequiredService<IRepository<Order>>();
            // Inserting first gives the order its Id. The custom order number is then set from
            // that Id and stored with a second update.
            await orders.InsertAsync(order);
            order.CustomOrderNumber = order.Id.ToString();
            await orders.UpdateAsync(order);
            // The item's weight of 1.2 is the one the linked Packeta row reports. It is inserted
            // before the event so the handler can see it.
            await services.GetRequiredService<IRepository<OrderItem>>().InsertAsync(new OrderItem
            {
                OrderId = order.Id, ProductId = 1, Quantity = 1, UnitPriceInclTax = 1890,
                PriceInclTax = 1890, ItemWeight = 1.2m
            });
            // Publishing the event is what makes the module link the customer's pending Packeta
            // row to this order. Only inserting the order would leave it unlinked.
            await services.GetRequiredService<IEventPublisher>().PublishAsync(new OrderPlacedEvent(order));
            orderId = order.Id;
        });
        return orderId;
    }

    /// <summary>
    /// Customer at the shipping method step, then point 1001 saved, then an order placed for the
    /// pickup option. The result is a linked order ready for a shipment.
    /// </summary>
    private static async Task<int> PickupOrderAsync(Shop shop)
    {
        var customer = await CustomerAtShippingMethodAsync(shop);
        await SavePickupPointAsync(customer);
        return await PlaceOrderAsync(shop, PickupOption);
    }

    /// <summary>
    /// The fields a form would post: inputs with their values, checkboxes only when checked.
    /// </summary>
    private static Dictionary<string, string> FormFields(string html)
    {
        // Only <input> tags are read, and only attributes written as name="value" with a leading
        // space. The first input with a given name wins. The checkbox helper writes a hidden
        // "false" after each checkbox, so a checked box gives "true" and skips the hidden one. An
        // unchecked box is skipped and its hidden "false" is kept.
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(html, "<input [^>]*>"))
        {
            // Attribute values are HTML-decoded, so entities such as &quot; in saved values post
            // back as plain text. A missing attribute gives null, which skips the input if it has
            // no name or posts an empty value if it has no value.
            string? Attribute(string name) => Regex.Match(input.Value, $" {name}=\"([^\"]*)\"") is { Success: true } m ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
            var name = Attribute("name");
            if (name == null || (Attribute("type") == "checkbox" && !input.Value.Contains("checked")) || fields.ContainsKey(name))
                continue;
            fields[name] = Attribute("value") ?? "";
        }
        return fields;
    }

    /// <summary>
    /// The admin adds a shipment on /Admin/Order/AddShipment as packeta-addshipment.js has it: the
    /// Packeta panel's fields (with the changes) saved first, then the shipment form. Answers the
    /// shipment details page.
    /// </summary>
    private static async Task<string> AddShipmentAsync(Browser admin, int orderId, Dictionary<string, string>? changes = null)
    {
        // The panel arrives with the module's prefilled values, such as weight and cash on
        // delivery. Scraping them keeps every field the save action expects.
        var panel = await admin.GetPageAsync($"/Admin/PacketaShipment/_ShipmentConfigurationPacketa?orderId={orderId}");
        var fields = FormFields(panel);
        foreach (var (key, value) in changes ?? new())
            fields[key] = value;
        // OrderId is set after the changes, so it is always present and always matches the order
        // in the URL.
        fields["OrderId"] = orderId.ToString();
        // The first post mimics the script's save of the Packeta data. It must succeed before the
        // shipment exists, because creating the shipment is what sends the packet.
        var saved = await admin.PostFormAsync($"/Admin/Order/AddShipment/{orderId}", fields, "/Admin/PacketaShipment/SavePacketaShipmentData");
        Assert.Contains("\"success\":true", await saved.Content.ReadAsStringAsync());
        // Posted with an empty tracking number: the number on the details page must come from the
        // packet the module creates. The redirect to ShipmentDetails confirms the shipment was
        // stored.
        var added = await admin.PostFormAsync($"/Admin/Order/AddShipment/{orderId}", new() { ["OrderId"] = orderId.ToString(), ["TrackingNumber"] = "" });
        Assert.Contains("/Admin/Order/ShipmentDetails/", added.RequestMessage!.RequestUri!.AbsolutePath);
        return await added.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// On a failed match, Groups[1].Value is an empty string, which the refusal test relies on to
    /// assert that there is no number.
    /// </summary>
    private static string TrackingNumber(string shipmentDetails) =>
        Regex.Match(shipmentDetails, "<td id=\"tracking-number\">([^<]*)</td>").Groups[1].Value;

    /// <summary>
    /// Throws when the heading is missing, for example if the add did not reach the details page.
    /// </summary>
    private static int ShipmentId(string shipmentDetails) =>
        int.Parse(Regex.Match(shipmentDetails, "<h1>Shipment (\\d+) ").Groups[1].Value);

    /// <summary>
    /// Runs a synchronous read inside the shop's service scope and returns its result through a
    /// captured variable. Queries that must run before the scope closes are finished inside read,
    /// for example with ToList.
    /// </summary>
    private static async Task<T> ReadAsync<T>(Shop shop, Func<IServiceProvider, T> read)
    {
        T value = default!;
        await shop.WithServicesAsync(services =>
        {
            value = read(services);
            return Task.CompletedTask;
        });
        return value;
    }

    /// <summary>
    /// The rows of one of the part's tables (PacketaShipment, PacketaShippingOption), read through
    /// the shop's repository; the part's types are loaded by the program, not referenced here.
    /// </summary>
    private static Task<List<dynamic>> RowsAsync(Shop shop, string entity) => ReadAsync(shop, services =>
    {
        // Searches every loaded assembly for the module's entity type. First throws if the
        // module's assembly is not loaded.
        var type = AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType($"Fendalia.Plugin.Shipping.Packeta.Core.Domain.{entity}")).First(t => t != null)!;
        var repository = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(type));
        // Gets the generic repository's Table property by reflection. The cast to
        // IQueryable<object> works because the entity is a reference type. Each row becomes a
        // dynamic, so tests read columns by name.
        return ((IQueryable<object>)repository.GetType().GetProperty("Table")!.GetValue(repository)!).ToList<dynamic>();
    });

    /// <summary>
    /// Single throws when the order has no Packeta row or more than one, so each call also checks
    /// that exactly one row is linked.
    /// </summary>
    private static async Task<dynamic> PacketaShipmentOfOrderAsync(Shop shop, int orderId) =>
        (await RowsAsync(shop, "PacketaShipment")).Single(p => p.OrderId == orderId);

    private static string Status(dynamic packetaShipment) => packetaShipment.Status.ToString();

    private static Task<Order> OrderAsync(Shop shop, int orderId) =>
        ReadAsync(shop, services => services.GetRequiredService<IRepository<Order>>().Table.Single(o => o.Id == orderId));

    /// <summary>
    /// Latin1 maps each byte to one character, so PDF operators and the ASCII text strings in the
    /// label can be searched as a string.
    /// </summary>
    private static string PdfText(byte[] pdf) => Encoding.Latin1.GetString(pdf);

    [Fact]
    public async Task Install_seeds_eight_options_and_the_status_task_and_uninstall_keeps_the_options()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var configure = await admin.GetPageAsync("/Admin/Packeta/Configure");
        // Counts edit links on the configure page: eight means all seeded options are listed.
        Assert.Equal(8, Regex.Matches(configure, "/Admin/PacketaShippingOption/Edit/").Count);
        Assert.Contains("SK - nadměrná zásilka na adresu (do 15 kg)", configure);
        Assert.Contains("Packeta - shipment status sync", await admin.GetPageAsync("/Admin/ScheduleTask/List"));

        // Uninstalls by posting the system name to the uninstall action from the plugin list.
        await admin.PostFormAsync("/Admin/Plugin/List", new() { ["systemName"] = SystemName }, "/Admin/Plugin/Uninstall");
        Assert.DoesNotContain("Packeta - shipment status sync", await admin.GetPageAsync("/Admin/ScheduleTask/List"));
        // Uninstall must remove every setting whose name starts with "PacketaSettings." and every
        // locale resource under the plugin's prefix.
        Assert.False(await ReadAsync(shop, services => services.GetRequiredService<IRepository<Setting>>().Table.Any(s => s.Name.StartsWith("PacketaSettings."))));
        Assert.False(await ReadAsync(shop, services => services.GetRequiredService<IRepository<LocaleStringResource>>().Table
            .Any(r => r.ResourceName.StartsWith("Plugins.Shipping.Packeta"))));
        // The option rows survive uninstall, still eight.
        Assert.Equal(8, (await RowsAsync(shop, "PacketaShippingOption")).Count);

        // Reinstalling must bring back the schedule task and the configure link on the admin home
        // page.
        await admin.PostFormAsync("/Admin/Plugin/List", new() { ["systemName"] = SystemName }, "/Admin/Plugin/Install");
        Assert.Contains("Packeta - shipment status sync", await admin.GetPageAsync("/Admin/ScheduleTask/List"));
        Assert.Contains("<a href=\"/Admin/Packeta/Configure\" class=\"fas fa-cog\">Konfigurace</a>", await admin.GetPageAsync("/Admin"));
    }

    [Fact]
    public async Task The_admin_saves_the_configuration_with_the_warehouse_map_and_the_connection_test_passes()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var page = await admin.GetPageAsync("/Admin/Packeta/Configure");
        // The saved API URL is shown back in the form.
        Assert.Contains($"value=\"{OutsideServers.HttpsAddress}/packeta/soap\"", page);
        Assert.Contains("name=\"Warehouses[1].PacketaAddressId\" value=\"1001\"", page);
        Assert.Matches("<input type=\"radio\" value=\"1\" checked=\"checked\" id=\"DefaultWarehouseId\"", page);

        // Posts the fields scraped from the saved page, so the test also checks that the stored
        // values round-trip into a working connection.
        var test = await admin.PostAsync("/Admin/Packeta/TestConnection", new FormUrlEncodedContent(FormFields(page)));
        // PostAsync hands back the parsed JSON, whose "ok" and "message" carry the result.
        Assert.True(test.GetProperty("ok").GetBoolean());
        Assert.Equal("Připojení k Zásilkovně funguje.", test.GetProperty("message").GetString());
    }

    [Theory]
    [InlineData("ApiPassword", "wrong-password", "Heslo API bylo odmítnuto.")]
    [InlineData("ApiKey", "wrong-key", "Klíč API byl odmítnut.")]
    [InlineData("ApiKey", "", "Není vyplněn klíč API.")]
    public async Task The_connection_test_names_a_refused_or_missing_credential(string field, string value, string message)
    {
        await using var shop = new Shop();
        // Each row changes one field of an otherwise valid configuration before saving, so the
        // message has to name exactly that credential.
        var configuration = Configuration();
        configuration[field] = value;
        var admin = await ConfigureAsync(shop, configuration);
        var page = await admin.GetPageAsync("/Admin/Packeta/Configure");
        var test = await admin.PostAsync("/Admin/Packeta/TestConnection", new FormUrlEncodedContent(FormFields(page)));
        Assert.False(test.GetProperty("ok").GetBoolean());
        Assert.Equal(message, test.GetProperty("message").GetString());
    }

    [Fact]
    public async Task The_admin_creates_edits_copies_and_deletes_a_shipping_option()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        // Two locales, for language ids 1 and 2, with different public names. The edit page must
        // show the language-2 name. The price uses a comma decimal.
        var option = new Dictionary<string, string>
        {
            ["InternalName"] = "CZ - expres", ["PublicName"] = "Zásilkovna expres (CZ)", ["PublicDescription"] = "Do druhého dne",
            ["Locales[0].LanguageId"] = "1", ["Locales[0].PublicName"] = "Zásilkovna expres (CZ)", ["Locales[0].PublicDescription"] = "Do druhého dne",
            ["Locales[1].LanguageId"] = "2", ["Locales[1].PublicName"] = "Packeta express (CZ)", ["Locales[1].PublicDescription"] = "Next day",
            ["TargetCountryIso2"] = "CZ", ["Price"] = "149,50", ["MaxWeight"] = "3", ["DisplayOrder"] = "3", ["SortOrder"] = "0",
            ["Enabled"] = "true", ["PickupPoint"] = "false"
        };
        var created = await (await admin.PostFormAsync("/Admin/PacketaShippingOption/Create", option)).Content.ReadAsStringAsync();
        Assert.Contains("CZ - expres", created);
        // The new id is read from the last edit link on the returned list, so the list must show
        // the created option after the eight seeded ones.
        var id = Regex.Matches(created, "/Admin/PacketaShippingOption/Edit/(\\d+)").Select(m => m.Groups[1].Value).Last();
        Assert.Contains("value=\"Packeta express (CZ)\"", await admin.GetPageAsync($"/Admin/PacketaShippingOption/Edit/{id}"));

        // The edit post needs the id in the form. Raising the price to 159 lets the copy be
        // checked against the edited values rather than the created ones.
        option["Id"] = id;
        option["Price"] = "159";
        await admin.PostFormAsync($"/Admin/PacketaShippingOption/Edit/{id}", option);
        // Duplicate is posted from the edit page. The redirect lands on the copy's edit page,
        // whose last path segment is the copy's id.
        var copied = await admin.PostFormAsync($"/Admin/PacketaShippingOption/Edit/{id}", option, "/Admin/PacketaShippingOption/Duplicate");
        var copy = copied.RequestMessage!.RequestUri!.AbsolutePath.Split('/').Last();
        Assert.NotEqual(id, copy);
        Assert.Contains("Možnost dopravy byla zkopírována.", await copied.Content.ReadAsStringAsync());

        // Delete is posted for the original id. The copy must survive with the edited price of 159
        // and the same public name, but with an internal name different from the original.
        await admin.PostFormAsync("/Admin/Packeta/Configure", new(), $"/Admin/PacketaShippingOption/Delete/{id}");
        var options = await RowsAsync(shop, "PacketaShippingOption");
        Assert.DoesNotContain(options, o => o.Id == int.Parse(id));
        var left = options.Single(o => o.Id == int.Parse(copy));
        Assert.Equal(159m, (decimal)left.Price);
        Assert.Equal("Zásilkovna expres (CZ)", (string)left.PublicName);
        Assert.NotEqual("CZ - expres", (string)left.InternalName);
    }

    [Fact]
    public async Task Checkout_offers_the_tightest_packeta_pickup_and_home_options_for_the_cart()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var customer = await CustomerAtShippingMethodAsync(shop);
        var page = await customer.GetPageAsync("/checkout/shippingmethod");
        Assert.Contains($"value=\"{PickupOption}___{SystemName}\"", page);
        // A 1.2 kg cart to the customer's Czech address gets the standard pickup at 64 and home
        // delivery at 89. Oversized and Slovak options are left out.
        Assert.Contains($"{PickupOption} (64,00)", page);
        Assert.Contains($"{HomeOption} (89,00)", page);
        Assert.DoesNotContain("nadměrný", page);
        Assert.DoesNotContain("(SK)", page);

        // Four backpacks (4,8 kg) and a product of the admin pages without weight, counted at the
        // default 1 kg: over the 5 kg of the standard options.
        await admin.PostFormAsync("/Admin/Product/Create", new() { ["Name"] = "Skladová paleta", ["Price"] = "4900", ["Published"] = "true" });
        // One backpack already in the cart plus 3 more makes 4. Adding the created weightless
        // product gives 4.8 + 1 = 5.8 kg.
        await customer.PostFormAsync("/horsky-batoh-30-l", new() { ["quantity"] = "3" }, "/addproducttocart/details/1/1");
        await customer.PostFormAsync("/horsky-batoh-30-l", new() { ["quantity"] = "1" }, "/addproducttocart/details/4/1");
        var heavier = await customer.GetPageAsync("/checkout/shippingmethod");
        // Only the oversized pickup at 120 is checked for, and the standard pickup must be gone.
        Assert.Contains("Zásilkovna - nadměrný balík - osobní odběr (CZ) (120,00)", heavier);
        Assert.DoesNotContain($"{PickupOption} (", heavier);
    }

    [Fact]
    public async Task Rates_follow_the_weight_limits_the_destination_country_the_package_size_and_the_enabled_switch()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        // Reads option 1's edit form and lowers its MaxWeight to 1, below the 1.2 kg backpack. The
        // cart then exceeds the standard pickup limit and gets the oversized pickup at 120, while
        // home delivery at 89 still fits.
        var standardPickup = FormFields(await admin.GetPageAsync("/Admin/PacketaShippingOption/Edit/1"));
        standardPickup["MaxWeight"] = "1";
        await admin.PostFormAsync("/Admin/PacketaShippingOption/Edit/1", standardPickup);
        var customer = await CustomerAtShippingMethodAsync(shop);
        var heavier = await customer.GetPageAsync("/checkout/shippingmethod");
        Assert.Contains("Zásilkovna - nadměrný balík - osobní odběr (CZ) (120,00)", heavier);
        Assert.Contains($"{HomeOption} (89,00)", heavier);
        Assert.DoesNotContain($"{PickupOption} (", heavier);

        // A new shipping address in country 2 moves the destination, so only options targeting
        // that country are offered. The Slovak pickup is priced at 75.
        await customer.PostFormAsync("/checkout/shippingaddress", new()
        {
            ["ShippingNewAddress.FirstName"] = "Jan", ["ShippingNewAddress.LastName"] = "Novák", ["ShippingNewAddress.Email"] = Shop.CustomerEmail,
            ["ShippingNewAddress.CountryId"] = "2", ["ShippingNewAddress.City"] = "Bratislava", ["ShippingNewAddress.Address1"] = "Obchodná 5",
            ["ShippingNewAddress.ZipPostalCode"] = "81106", ["ShippingNewAddress.PhoneNumber"] = "+421 900 123 456"
        });
        var slovakia = await customer.GetPageAsync("/checkout/shippingmethod");
        Assert.Contains("Zásilkovna - osobní odběr (SK) (75,00)", slovakia);
        Assert.DoesNotContain("(CZ)", slovakia);

        // With the trekking poles (1,35 m long) beside the backpack the package fits no option.
        await customer.AddToCartAsync("/trekove-hole", 2, 1);
        var tooLong = await customer.GetPageAsync("/checkout/shippingmethod");
        // No module option value is present, and neither is the disabled message. This tells "no
        // option fits" apart from the switch being off, which the last check shows.
        Assert.DoesNotContain($"___{SystemName}\"", tooLong);
        Assert.DoesNotContain("Packeta shipping is disabled", tooLong);

        var disabled = Configuration();
        disabled["ShippingEnabled"] = "false";
        // With ShippingEnabled false, the module reports itself disabled at checkout.
        await admin.PostFormAsync("/Admin/Packeta/Configure", disabled);
        Assert.Contains("Packeta shipping is disabled", await customer.GetPageAsync("/checkout/shippingmethod"));
    }

    [Fact]
    public async Task The_shipping_method_step_loads_the_widget_and_the_point_it_hands_over_is_kept_for_the_pickup_option()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        var customer = await CustomerAtShippingMethodAsync(shop);
        var page = await customer.GetPageAsync("/checkout/shippingmethod");
        // The page passes the configured API key to the widget script through a global variable.
        Assert.Contains("window.packetaApiKey = \"packeta-demo-key\";", page);
        Assert.Contains($"<script src=\"/Plugins/{SystemName}/Presentation/Scripts/packeta-shipping.js\"></script>", page);
        Assert.Contains("<script src=\"https://widget.packeta.com/v6/www/js/library.js\"></script>", page);
        Assert.Equal(HttpStatusCode.OK, (await customer.GetAsync($"/Plugins/{SystemName}/Presentation/Scripts/packeta-shipping.js")).StatusCode);
        // The option types JSON is keyed by option name. The pickup option says it accepts any
        // point, and home delivery has no entry because it needs no widget.
        var types = System.Text.Json.JsonDocument.Parse(await (await customer.GetAsync("/PacketaCheckout/GetPacketaOptionTypes")).Content.ReadAsStringAsync()).RootElement;
        Assert.True(types.GetProperty(PickupOption).GetProperty("any").GetBoolean());
        Assert.False(types.TryGetProperty(HomeOption, out _));

        await SavePickupPointAsync(customer);
        // Choosing the pickup option after the point was posted must store the point as the
        // customer's selected pickup point.
        await customer.PostFormAsync("/checkout/shippingmethod", new() { ["shippingoption"] = $"{PickupOption}___{SystemName}" });
        PickupPoint? point = null;
        await shop.WithServicesAsync(async services =>
        {
            var jan = await services.GetRequiredService<IRepository<Customer>>().GetByIdAsync(2);
            // Reads customer 2's selected pickup point attribute for store 1. The module must have
            // filled its id, country code and its own system name as provider.
            point = await services.GetRequiredService<IGenericAttributeService>().GetAttributeAsync<PickupPoint>(jan, NopCustomerDefaults.SelectedPickupPointAttribute, 1);
        });
        Assert.Equal("1001", point!.Id);
        Assert.Equal("CZ", point.CountryCode);
        Assert.Equal(SystemName, point.ProviderSystemName);
        var saved = (await RowsAsync(shop, "PacketaShipment")).Single();
        // Before any order exists the module keeps exactly one row, with status Created, holding
        // the posted point.
        Assert.Equal(("Created", true, "1001"), (Status(saved), (bool)saved.IsPickupPoint, (string)saved.PickupPointId));
    }

    [Fact]
    public async Task Home_delivery_saves_the_shipping_address_with_its_country_code_on_the_same_pending_shipment()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        var customer = await CustomerAtShippingMethodAsync(shop);
        await SavePickupPointAsync(customer);
        // Posting the shipping address after a pickup point must overwrite the same pending row;
        // Single below fails if a second row was added. The row's point id becomes the address id
        // "1".
        var response = await customer.GetAsync("/PacketaCheckout/SaveShippingAddressAsPickupPoint");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        var saved = (await RowsAsync(shop, "PacketaShipment")).Single();
        Assert.False((bool)saved.IsPickupPoint);
        Assert.Equal(("1", "Kounicova 12", "Brno", "CZ"), ((string)saved.PickupPointId, (string)saved.Street, (string)saved.City, (string)saved.Country));
        // The formatted address joins city, street, zip and country name, in that order.
        Assert.Equal("Brno, Kounicova 12, 602 00, Česká republika", (string)saved.FormattedAddress);
    }

    [Fact]
    public async Task Pickup_point_posts_without_a_point_id_or_city_are_refused()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        // A post with no session and only an id and flag lacks the point's name and city. It is
        // answered 400 with a plain message and stores no row.
        var invalid = await shop.CreateClient().PostAsync("/PacketaCheckout/SavePickupPoint",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["Id"] = "1001", ["IsPickupPoint"] = "true" }));
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Equal("Invalid pickup point data.", await invalid.Content.ReadAsStringAsync());
        Assert.Empty(await RowsAsync(shop, "PacketaShipment"));
    }

    [Fact]
    public async Task Placing_an_order_links_the_chosen_pickup_point_with_price_weight_and_cash_on_delivery()
    {
        await using var shop = new Shop();
        var configuration = Configuration();
        // Cash on delivery applies only when the order's payment method equals this setting. Here
        // it matches the PlaceOrderAsync default.
        configuration["CashOnDeliveryPaymentMethod"] = "Payments.CashOnDelivery";
        await ConfigureAsync(shop, configuration);
        var orderId = await PickupOrderAsync(shop);

        var linked = await PacketaShipmentOfOrderAsync(shop, orderId);
        Assert.Equal("LinkedToNopOrder", Status(linked));
        // The linked row takes 64 CZK shipping from the order, the 1954 order total as the
        // cash-on-delivery amount, and the 1.2 kg item weight.
        Assert.Equal((64m, "CZK", true, 1954m, 1.2m),
            ((decimal)linked.ShippingPrice, (string)linked.Currency, (bool)linked.UseCashOnDelivery, (decimal)linked.CashOnDeliveryAmount, (decimal)linked.Weight));
        Assert.Equal(1, (int)linked.ShippingMethodId);
        Assert.True((bool)linked.SpecifyDimensions);
    }

    [Fact]
    public async Task An_order_by_another_carrier_or_paid_otherwise_is_not_linked_or_not_cash_on_delivery()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        var customer = await CustomerAtShippingMethodAsync(shop);
        await SavePickupPointAsync(customer);
        // The first order uses a method name that is no module option, so no row is linked to it.
        var other = await PlaceOrderAsync(shop, "Osobní odběr");
        Assert.DoesNotContain(await RowsAsync(shop, "PacketaShipment"), p => p.OrderId == other);

        // The second order uses the pickup option and is linked, but card payment does not match
        // the configured cash-on-delivery method, which is empty in the default configuration.
        var paidByCard = await PlaceOrderAsync(shop, PickupOption, "Payments.Card");
        Assert.False((bool)(await PacketaShipmentOfOrderAsync(shop, paidByCard)).UseCashOnDelivery);
    }

    [Fact]
    public async Task The_add_shipment_page_shows_the_packeta_panel_and_its_values_go_with_the_packet()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var orderId = await PickupOrderAsync(shop);
        // The add shipment page must include the script that loads the Packeta panel.
        Assert.Contains($"/Plugins/{SystemName}/Presentation/Scripts/packeta-addshipment.js", await admin.GetPageAsync($"/Admin/Order/AddShipment/{orderId}"));
        var panel = await admin.GetPageAsync($"/Admin/PacketaShipment/_ShipmentConfigurationPacketa?orderId={orderId}");
        Assert.Contains("<td>Jan Novák</td>", panel);
        Assert.Contains("<td>Vodičkova 14, Praha, 11000</td>", panel);
        // Order 1 is not a Packeta order, so its panel comes back empty.
        Assert.Empty(await admin.GetPageAsync("/Admin/PacketaShipment/_ShipmentConfigurationPacketa?orderId=1"));

        // Changed panel values must be stored on the row and travel with the packet. The label
        // shows them back with a dot decimal: 2.5 kg and 1954.00 CZK.
        var details = await AddShipmentAsync(admin, orderId, new()
        {
            ["PacketaWeight"] = "2,5", ["PacketaUseCashOnDelivery"] = "true", ["PacketaCashOnDeliveryAmount"] = "1954", ["PacketaNote"] = "Křehké"
        });
        var saved = await PacketaShipmentOfOrderAsync(shop, orderId);
        Assert.Equal((2.5m, true, "Křehké"), ((decimal)saved.Weight, (bool)saved.UseCashOnDelivery, (string)saved.Note));
        var label = PdfText(await (await admin.GetAsync($"/Admin/PacketaShipment/PrintLabel?shipmentId={ShipmentId(details)}")).Content.ReadAsByteArrayAsync());
        Assert.Contains("(Weight 2.5 kg)", label);
        Assert.Contains("(COD 1954.00 CZK)", label);
    }

    [Fact]
    public async Task Adding_a_shipment_creates_the_packet_and_puts_its_number_on_that_shipment()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var orderId = await PickupOrderAsync(shop);
        // An earlier shipment of the order, stored without events (no packet was made for it).
        await shop.WithServicesAsync(services =>
            services.GetRequiredService<IRepository<Shipment>>().InsertAsync(new Shipment { OrderId = orderId, CreatedOnUtc = DateTime.UtcNow }, false));

        var details = await AddShipmentAsync(admin, orderId);
        var packetId = TrackingNumber(details);
        Assert.Matches("^\\d{10}$", packetId);
        var packeta = await PacketaShipmentOfOrderAsync(shop, orderId);
        // After the packet is created, the row holds the 10-digit number and the new shipment's
        // id, and has status ReceivedData. The order moves from Pending to Processing.
        Assert.Equal(("ReceivedData", packetId, ShipmentId(details)), (Status(packeta), (string)packeta.CarrierShipmentId, (int)packeta.ShipmentId));
        Assert.Equal(OrderStatus.Processing, (await OrderAsync(shop, orderId)).OrderStatus);
        Assert.Single(await ReadAsync(shop, services => services.GetRequiredService<IRepository<Shipment>>().Table.Where(s => s.OrderId == orderId && s.TrackingNumber == packetId).ToList()));
    }

    [Fact]
    public async Task A_packet_the_api_refuses_leaves_the_shipment_without_a_number_and_says_why()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var customer = await CustomerAtShippingMethodAsync(shop);
        // Point 9999 is unknown to the API, so creating the packet fails validation.
        await SavePickupPointAsync(customer, "9999");
        var unknownPoint = await PlaceOrderAsync(shop, PickupOption);
        var invalid = await AddShipmentAsync(admin, unknownPoint);
        Assert.Equal("", TrackingNumber(invalid));
        // The page shows the module's validation notice with the API's own reason. The shipment
        // keeps an empty tracking number.
        Assert.Contains("Packeta - Chyba při validaci dat na Packeta API, doprava byla odebrána.", invalid);
        Assert.Contains("Unknown pickup point or carrier 9999.", invalid);

        // Saves point 1001 again so the second order carries a valid point. The failure there
        // comes only from the wrong password.
        await SavePickupPointAsync(customer);
        var orderId = await PlaceOrderAsync(shop, PickupOption);
        var wrong = Configuration();
        wrong["ApiPassword"] = "wrong-password";
        await admin.PostFormAsync("/Admin/Packeta/Configure", wrong);
        var refused = await AddShipmentAsync(admin, orderId);
        Assert.Equal("", TrackingNumber(refused));
        // A refused call shows the call error with the API's message. The row stays
        // LinkedToNopOrder and the order stays Pending, so the admin can retry.
        Assert.Contains("Packeta - Chyba při volání Packeta API, doprava byla odebrána. Chyba: Incorrect API password.", refused);
        Assert.Equal("LinkedToNopOrder", Status(await PacketaShipmentOfOrderAsync(shop, orderId)));
        Assert.Equal(OrderStatus.Pending, (await OrderAsync(shop, orderId)).OrderStatus);
    }

    [Fact]
    public async Task A_home_delivery_packet_goes_to_the_shipping_address_by_the_home_delivery_carrier()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var customer = await CustomerAtShippingMethodAsync(shop);
        // The shipping address is used as the delivery target, so the packet is created for home
        // delivery.
        await customer.GetPageAsync("/PacketaCheckout/SaveShippingAddressAsPickupPoint");
        var details = await AddShipmentAsync(admin, await PlaceOrderAsync(shop, HomeOption));

        Assert.Matches("^\\d{10}$", TrackingNumber(details));
        var label = PdfText(await (await admin.GetAsync($"/Admin/PacketaShipment/PrintLabel?shipmentId={ShipmentId(details)}")).Content.ReadAsByteArrayAsync());
        // The label names the home delivery carrier and the street of the shipping address.
        Assert.Contains("(CZ Zasilkovna domu HD: Kounicova 12", label);

        // A delivery address posted with an id that is no number goes out the same way.
        await SavePickupPointAsync(customer, "adresa", isPickupPoint: "false");
        // IsPickupPoint false with a non-numeric id must still produce a home delivery packet with
        // a 10-digit number.
        Assert.Matches("^\\d{10}$", TrackingNumber(await AddShipmentAsync(admin, await PlaceOrderAsync(shop, HomeOption))));
    }

    [Fact]
    public async Task Shipment_details_link_the_packet_to_packeta_tracking_and_list_its_events()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var details = await AddShipmentAsync(admin, await PickupOrderAsync(shop));
        // The details page builds the tracking URL from the packet number.
        Assert.Contains($"<td id=\"tracking-url\">https://tracking.packeta.com/cz/?id={TrackingNumber(details)}</td>", details);
        Assert.Contains("The shipment was sent to Packeta to proccess the request.", details);
        // The events list shows the packet's history, including the DataSentToPacketa entry.
        Assert.Contains("DataSentToPacketa", details);
    }

    [Fact]
    public async Task The_shipment_page_has_the_print_label_button_and_it_downloads_the_label_pdf()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var details = await AddShipmentAsync(admin, await PickupOrderAsync(shop));
        var shipmentId = ShipmentId(details);
        // The print button links to PrintLabel by shipment id.
        Assert.Contains($"href=\"/Admin/PacketaShipment/PrintLabel?shipmentId={shipmentId}\"", details);
        Assert.Contains("Vytisknout štítek Zásilkovny", details);

        var label = await admin.GetAsync($"/Admin/PacketaShipment/PrintLabel?shipmentId={shipmentId}");
        Assert.Equal("application/pdf", label.Content.Headers.ContentType!.MediaType);
        // The file name carries the packet's tracking number.
        Assert.Equal($"PacketaPackage_{TrackingNumber(details)}.pdf", label.Content.Headers.ContentDisposition!.FileName);
        var pdf = PdfText(await label.Content.ReadAsByteArrayAsync());
        Assert.StartsWith("%PDF", pdf);
        // This MediaBox is A4 in points, matching the A6_A4 label format in the configuration. The
        // recipient's name appears without diacritics.
        Assert.Contains("/MediaBox [0 0 595.28 841.89]", pdf);
        Assert.Contains("(Jan Novak)", pdf);
    }

    [Fact]
    public async Task A_label_is_refused_without_a_packet_and_falls_back_to_the_packaging_slip_without_settings()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var orderId = await PickupOrderAsync(shop);
        var shipmentId = 0;
        await shop.WithServicesAsync(async services =>
        {
            var shipment = new Shipment { OrderId = orderId, CreatedOnUtc = DateTime.UtcNow };
            await services.GetRequiredService<IRepository<Shipment>>().InsertAsync(shipment, false);
            shipmentId = shipment.Id;
        });
        // A shipment with no packet gets 404 from PrintLabel.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/Admin/PacketaShipment/PrintLabel?shipmentId={shipmentId}")).StatusCode);

        var missing = Configuration();
        missing["ApiPassword"] = "";
        // With an empty API password, PrintLabel does not fail but redirects to the shop's
        // packaging slip for that shipment.
        await admin.PostFormAsync("/Admin/Packeta/Configure", missing);
        var slip = await admin.GetAsync($"/Admin/PacketaShipment/PrintLabel?shipmentId={shipmentId}");
        Assert.Equal("/Admin/Order/PdfPackagingSlip", slip.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Equal($"packagingslip_{shipmentId}.pdf", slip.Content.Headers.ContentDisposition!.FileName);
    }

    [Fact]
    public async Task The_shipment_list_prints_merged_labels_and_orders_and_cancels_a_courier_pickup()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        // Two orders, each with its own shipment and packet, give two rows in the management list.
        var first = TrackingNumber(await AddShipmentAsync(admin, await PickupOrderAsync(shop)));
        var second = TrackingNumber(await AddShipmentAsync(admin, await PickupOrderAsync(shop)));
        Assert.Contains("href=\"/Admin/PacketaShipmentManagement/List\"", await admin.GetPageAsync("/Admin"));
        var list = await admin.GetPageAsync("/Admin/PacketaShipmentManagement/List");
        Assert.Contains($"<td>{first}</td>", list);
        Assert.Contains($"<td>{second}</td>", list);
        // Each listed row has a checkbox named selectedIds whose value is posted back by
        // PostSelectionAsync.
        var ids = Regex.Matches(list, "name=\"selectedIds\" value=\"(\\d+)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(2, ids.Count);

        var labels = await PostSelectionAsync(admin, "BulkPrintLabels", ids);
        Assert.Equal("application/pdf", labels.Content.Headers.ContentType!.MediaType);
        var pdf = PdfText(await labels.Content.ReadAsByteArrayAsync());
        // "/Count 1" means the two labels are merged onto a single page.
        Assert.Contains("/Count 1", pdf);
        // The label prints the 10-digit number split 3-4-3 after "Z"; for example 1234567890
        // becomes "Z 123 4567 890".
        Assert.Contains($"(Z {first[..3]} {first[3..7]} {first[7..]})", pdf);
        Assert.Contains($"(Z {second[..3]} {second[3..7]} {second[7..]})", pdf);

        var ordered = await (await PostSelectionAsync(admin, "BulkOrderPickup", ids)).Content.ReadAsStringAsync();
        // Ordering a courier pickup gives each selected row an id of "PU" plus six digits, and
        // every row becomes PickupOrderCreated.
        Assert.Equal(2, Regex.Matches(ordered, "<td>PU\\d{6} ").Count);
        Assert.All(await RowsAsync(shop, "PacketaShipment"), p => Assert.Equal("PickupOrderCreated", Status(p)));

        var cancelled = await (await PostSelectionAsync(admin, "BulkCancelPickup", ids)).Content.ReadAsStringAsync();
        Assert.DoesNotMatch("<td>PU\\d{6} ", cancelled);
        // Cancelling the pickup removes the ids from the page, puts each row back to
        // DataSentToPacketa and clears CarrierPickupOrderId.
        Assert.All(await RowsAsync(shop, "PacketaShipment"), p => Assert.Equal(("DataSentToPacketa", ""), (Status(p), (string)p.CarrierPickupOrderId)));
    }

    /// <summary>
    /// Posts the list's bulk form with the given shipments ticked, by one of its buttons.
    /// </summary>
    private static Task<HttpResponseMessage> PostSelectionAsync(Browser admin, string action, IEnumerable<string> ids) =>
        admin.PostFormAsync("/Admin/PacketaShipmentManagement/List",
            ids.Select((id, i) => (id, i)).ToDictionary(x => $"selectedIds[{x.i}]", x => x.id), $"/Admin/PacketaShipmentManagement/{action}");

    [Fact]
    public async Task A_courier_pickup_is_not_ordered_while_the_default_warehouse_has_no_address()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        await shop.WithServicesAsync(async services =>
        {
            var warehouses = services.GetRequiredService<IRepository<Warehouse>>();
            var praha = await warehouses.GetByIdAsync(1);
            // Warehouse 1, the default, loses its address. A courier pickup then cannot be
            // ordered, and the action must still answer 200 while leaving the row at ReceivedData.
            praha.AddressId = 0;
            await warehouses.UpdateAsync(praha);
        });
        await AddShipmentAsync(admin, await PickupOrderAsync(shop));
        // The single row's id is taken from the list's checkbox.
        var id = Regex.Match(await admin.GetPageAsync("/Admin/PacketaShipmentManagement/List"), "name=\"selectedIds\" value=\"(\\d+)\"").Groups[1].Value;

        var response = await PostSelectionAsync(admin, "BulkOrderPickup", new[] { id });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.DoesNotMatch("<td>PU\\d{6} ", await response.Content.ReadAsStringAsync());
        Assert.Equal("ReceivedData", Status((await RowsAsync(shop, "PacketaShipment")).Single()));
    }

    [Fact]
    public async Task The_status_sync_task_marks_the_order_shipped_and_then_delivered()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var orderId = await PickupOrderAsync(shop);
        var details = await AddShipmentAsync(admin, orderId);
        var packetId = TrackingNumber(details);
        // Looks up the id of the schedule task registered under this type name, for RunNow.
        var taskId = await shop.TaskIdAsync("UpdatePacketaStatusesTask");
        // A separate client with no shop session posts to the outside server's plain http address
        // to set the packet's status there.
        using var carrier = new HttpClient();
        // Runs the sync task at once through the admin's RunNow action instead of waiting for its
        // schedule.
        Task RunAsync() => admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = taskId }, "/Admin/ScheduleTask/RunNow");
        Task<Shipment> ShipmentAsync() =>
            ReadAsync(shop, services => services.GetRequiredService<IRepository<Shipment>>().Table.Single(s => s.OrderId == orderId));

        // With status code 4 set, one sync run must mark the order Shipped, set the row to
        // Departed and add the matching event to the details page.
        await carrier.PostAsync($"{OutsideServers.Address}/packeta/packets/{packetId}/status?code=4", null);
        await RunAsync();
        Assert.Equal(ShippingStatus.Shipped, (await OrderAsync(shop, orderId)).ShippingStatus);
        Assert.Equal("Departed", Status(await PacketaShipmentOfOrderAsync(shop, orderId)));
        var shipped = await admin.GetPageAsync($"/Admin/Order/ShipmentDetails/{ShipmentId(details)}");
        Assert.Contains("Packet is on its way to the destination.", shipped);

        // A run whose status calls fail (wrong API password) keeps the status, and the next good
        // run does not stamp the shipped date again.
        var shippedOn = (await ShipmentAsync()).ShippedDateUtc;
        var wrong = Configuration();
        wrong["ApiPassword"] = "wrong-password";
        await admin.PostFormAsync("/Admin/Packeta/Configure", wrong);
        await RunAsync();
        Assert.Equal("Departed", Status(await PacketaShipmentOfOrderAsync(shop, orderId)));
        // The good configuration is restored before the next run, which must leave ShippedDateUtc
        // as it was.
        await admin.PostFormAsync("/Admin/Packeta/Configure", Configuration());
        await RunAsync();
        Assert.Equal(shippedOn, (await ShipmentAsync()).ShippedDateUtc);

        // With status code 7 set, one run must mark the order Delivered and Complete, and fill
        // both the shipped and the delivery dates.
        await carrier.PostAsync($"{OutsideServers.Address}/packeta/packets/{packetId}/status?code=7", null);
        await RunAsync();
        var order = await OrderAsync(shop, orderId);
        Assert.Equal((ShippingStatus.Delivered, OrderStatus.Complete), (order.ShippingStatus, order.OrderStatus));
        var shipment = await ShipmentAsync();
        Assert.NotNull(shipment.ShippedDateUtc);
        Assert.NotNull(shipment.DeliveryDateUtc);
    }

    [Fact]
    public async Task Deleting_a_shipment_cancels_its_packet_and_the_order_can_be_shipped_again()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var orderId = await PickupOrderAsync(shop);
        var details = await AddShipmentAsync(admin, orderId);

        // Deletes the shipment through the admin action. With DeleteOnCancel on, the packet is
        // cancelled, the shipment removed, and the admin redirected to the order.
        var deleted = await admin.PostFormAsync($"/Admin/Order/ShipmentDetails/{ShipmentId(details)}", new() { ["id"] = ShipmentId(details).ToString() }, "/Admin/Order/DeleteShipment");
        Assert.Equal($"/Admin/Order/Edit/{orderId}", deleted.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("Packeta: Shipment was cancelled and unlinked from NOP shipment", await deleted.Content.ReadAsStringAsync());
        Assert.False(await ReadAsync(shop, services => services.GetRequiredService<IRepository<Shipment>>().Table.Any(s => s.OrderId == orderId)));
        var packeta = await PacketaShipmentOfOrderAsync(shop, orderId);
        // The row drops back to LinkedToNopOrder and loses its shipment id and packet number, so
        // the order can be shipped again.
        Assert.Equal("LinkedToNopOrder", Status(packeta));
        Assert.Null(packeta.ShipmentId);
        Assert.Null(packeta.CarrierShipmentId);

        var again = await AddShipmentAsync(admin, orderId);
        // A new shipment creates a new packet with a different number.
        Assert.NotEqual(TrackingNumber(details), TrackingNumber(again));
    }

    [Fact]
    public async Task Without_delete_on_cancel_deleting_a_shipment_cancels_the_packet_and_keeps_the_shipment()
    {
        await using var shop = new Shop();
        // DeleteOnCancel off: deleting a shipment cancels the packet but keeps the shipment, and
        // the row becomes Cancelled.
        var admin = await ConfigureAsync(shop, Configuration(deleteOnCancel: "false"));
        var orderId = await PickupOrderAsync(shop);
        var details = await AddShipmentAsync(admin, orderId);
        var shipmentId = ShipmentId(details);

        var kept = await admin.PostFormAsync($"/Admin/Order/ShipmentDetails/{shipmentId}", new() { ["id"] = shipmentId.ToString() }, "/Admin/Order/DeleteShipment");
        Assert.Equal($"/Admin/Order/Edit/{orderId}", kept.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("Delete on cancel option is disabled", await kept.Content.ReadAsStringAsync());
        Assert.True(await ReadAsync(shop, services => services.GetRequiredService<IRepository<Shipment>>().Table.Any(s => s.Id == shipmentId)));
        Assert.Equal("Cancelled", Status(await PacketaShipmentOfOrderAsync(shop, orderId)));
    }
}
