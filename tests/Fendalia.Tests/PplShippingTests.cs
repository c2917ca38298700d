/*
 * End-to-end tests of the PPL shipping plugin that drive a running shop through signed-in browsers
 * as a customer and as an administrator, then check the returned pages, JSON, PDFs and stored
 * orders. ConfigureAsync comes before any step that needs the plugin: it starts the outside
 * servers, points the plugin's API address at them and returns the admin browser that later steps
 * reuse. The checkout helpers take the customer to the shipping-method step, save a pickup point
 * and choose an option. PlaceOrderAsync reads that choice back from the customer's attributes to
 * store an order. AddShipmentAsync, TrackingNumber and PdfTextAsync then follow the order through
 * the admin's shipment pages, and PplStateAsync asks the PPL server directly.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Core.Events;
using Nop.Services.Orders;

namespace Fendalia.Tests;

/// <summary>
/// 029 (with 004, the shared carrier library): PPL rates and pickup points at checkout, the
/// shipment sent to PPL (the stand-in in stubs/Outside) when the administrator adds it, its label,
/// tracking, cancel and collection.
/// </summary>
public class PplShippingTests
{
    /// <summary>
    /// Page whose form saves the plugin settings; TestConnection and the option deletions are also
    /// posted from it.
    /// </summary>
    private const string Configure = "/Admin/PPL/Configure";
    /// <summary>
    /// Public name of the Czech pickup-point option. It is matched in option labels and also forms
    /// the first half of the shipping option value.
    /// </summary>
    private const string Pickup = "PPL - výdejní místa a boxy (CZ)";
    private const string Home = "PPL - balík na adresu (CZ)";
    /// <summary>
    /// Suffix after "___" in every PPL shipping option value. It also names the plugin's folder in
    /// script and resource paths.
    /// </summary>
    private const string SystemName = "Fendalia.Plugin.Shipping.PPL";

    /// <summary>
    /// Saves a full settings form and asserts the saved message, so every later step runs against a
    /// configured plugin. Decimal dimensions are written with a comma, the same form the admin
    /// pages use when they show values such as 59,50. An empty cashOnDelivery names no payment
    /// method as cash on delivery, so labels get no COD unless this is set. Calling it again with
    /// another clientSecret overwrites the earlier settings.
    /// </summary>
    private static async Task<Browser> ConfigureAsync(Shop shop, string clientSecret = "ppl-demo-secret", string cashOnDelivery = "")
    {
        // The API address below is built from OutsideServers.Address, so the servers must be
        // running before the settings are saved.
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync(Configure, new()
        {
            ["ShippingEnabled"] = "true", ["ApiUrl"] = OutsideServers.Address + "/ppl", ["ClientID"] = "ppl-demo-client",
            ["ClientSecret"] = clientSecret, ["DefaultWeight"] = "1", ["DefaultLength"] = "0,30", ["DefaultWidth"] = "0,30",
            ["DefaultHeight"] = "0,30", ["CashOnDeliveryPaymentMethod"] = cashOnDelivery, ["CheckoutWidget"] = "1", ["DefaultWarehouseId"] = "1"
        });
        // Only the success message is checked, so a validation error would fail here and not in
        // the test's later steps.
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    /// <summary>
    /// The customer puts the product in the cart and goes through the checkout's address steps
    /// (the shipping address given, or the address book's first one) to the shipping-method step.
    /// </summary>
    private static async Task<(Browser Customer, string Page)> ToShippingMethodAsync(Shop shop, string productPage, int productId,
        int quantity = 1, Dictionary<string, string>? newShippingAddress = null)
    {
        // Customer 2 in the data store; PlaceOrderAsync and SelectedPointAsync read this same
        // customer by id.
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        // Posts the product page's form to the add-to-cart endpoint for productId. Store 1 is the
        // last path segment.
        await customer.PostFormAsync(productPage, new() { ["quantity"] = quantity.ToString() }, $"/addproducttocart/details/{productId}/1");
        // Address book entry 1 serves as the billing address in every case.
        await customer.PostFormAsync("/checkout/billingaddress", new() { ["addressId"] = "1" }, "/checkout/selectbillingaddress");
        // With newShippingAddress, the shipping-address form itself is posted with new address
        // fields; without it, address book entry 1 is selected.
        var page = newShippingAddress == null
            ? await customer.PostFormAsync("/checkout/shippingaddress", new() { ["addressId"] = "1" }, "/checkout/selectshippingaddress")
            : await customer.PostFormAsync("/checkout/shippingaddress", newShippingAddress);
        // The final redirect must land on the shipping-method step. Otherwise the address steps
        // failed and the returned page is not the one the test expects.
        Assert.Equal("/checkout/shippingmethod", page.RequestMessage!.RequestUri!.AbsolutePath);
        return (customer, await page.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The PPL options of the shipping-method step as their labels show them ("name (rate)").
    /// </summary>
    private static List<string> PplOptions(string page) =>
        Regex.Matches(page, $"value=\"[^\"]+___{SystemName}\"[^>]*/>\\s*<label[^>]*>([^<]+)</label>").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// What PPL's map hands to the checkout script when the customer clicks a parcel shop, posted
    /// as the script posts it.
    /// </summary>
    private static Task<HttpResponseMessage> SavePickupPointAsync(Browser customer, string code = "KM12345678") =>
        customer.PostFormAsync("/checkout/shippingmethod", new()
        {
            ["Id"] = code, ["Name"] = "PPL Parcelshop Trafika Vodičkova", ["Street"] = "Vodičkova 30", ["City"] = "Praha", ["Zip"] = "11000",
            ["Country"] = "CZ", ["FormattedAddress"] = "PPL Parcelshop Trafika Vodičkova, Vodičkova 30, 11000, Praha", ["IsPickupPoint"] = "true"
        }, "/PPLCheckout/SavePickupPoint");

    /// <summary>
    /// Option values use the "{name}___{system name}" form. The option name must match a PPL
    /// option's public name exactly.
    /// </summary>
    private static Task<HttpResponseMessage> SelectShippingAsync(Browser customer, string option) =>
        customer.PostFormAsync("/checkout/shippingmethod", new() { ["shippingoption"] = $"{option}___{SystemName}" });

    /// <summary>
    /// Places the customer's cart as an order with the chosen shipping option and a payment method
    /// the program itself does not offer (cash on delivery): stored as the host's order processing
    /// stores one and announced with OrderPlacedEvent through the host's event publisher.
    /// </summary>
    private static async Task<int> PlaceOrderAsync(Shop shop, string paymentMethod = "Payments.CashOnDelivery")
    {
        // The callback assigns this variable, because WithServicesAsync returns no value of its
        // own.
        var orderId = 0;
        await shop.WithServicesAsync(async services =>
        {
            // Same customer the checkout helpers sign in; the attributes read below are the ones
            // those browser steps saved for store 1.
            var customer = await services.GetRequiredService<ICustomerService>().GetCustomerByIdAsync(2);
            var option = await services.GetRequiredService<IGenericAttributeService>()
                .GetAttributeAsync<ShippingOption>(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, 1);
            var cart = await services.GetRequiredService<IShoppingCartService>().GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, 1);
            var products = services.GetRequiredService<IRepository<Product>>();
            // First throws if a cart item's product is gone. Every cart line needs its product for
            // its price and weight.
            var lines = cart.Select(item => (Item: item, Product: products.Table.First(p => p.Id == item.ProductId))).ToList();
            // Plain price times quantity, with no discounts or tax. For example, three head
            // torches give three times the product price.
            var subtotal = lines.Sum(l => l.Product.Price * l.Item.Quantity);
            // A pickup point goes to the order as its pickup address, as the host's order processing does.
            var point = option.IsPickupInStore ? await services.GetRequiredService<IGenericAttributeService>()
                .GetAttributeAsync<PickupPoint>(customer, NopCustomerDefaults.SelectedPickupPointAttribute, 1) : null;
            // Country lookup by the point's two-letter code uses First, so a code with no matching
            // Country row throws. An order for a point saved as SK gets the Slovak country id.
            var pickupAddress = point == null ? null : new Address
            {
                Address1 = point.Address, City = point.City, ZipPostalCode = point.ZipPostalCode, CreatedOnUtc = DateTime.UtcNow,
                CountryId = services.GetRequiredService<IRepository<Country>>().Table.First(c => c.TwoLetterIsoCode == point.CountryCode).Id
            };
            // Inserting the address first gives it an Id, which the order's PickupAddressId uses
            // below.
            if (pickupAddress != null)
                await services.GetRequiredService<IRepository<Address>>().InsertAsync(pickupAddress);
            var orders = services.GetRequiredService<IRepository<Order>>();
            // A pickup order carries PickupAddressId and no shipping address; a home order carries
            // the customer's shipping address. The plugin can therefore tell the two kinds apart
            // from the order alone. Totals include the option's rate, so a 649 torch with the 75
            // pickup rate gives OrderTotal 724.
            var order = new Order
            {
                OrderGuid = Guid.NewGuid(), StoreId = 1, CustomerId = customer.Id, BillingAddressId = customer.BillingAddressId!.Value,
                ShippingAddressId = point == null ? customer.ShippingAddressId : null, PickupAddressId = pickupAddress?.Id,
                OrderStatus = OrderStatus.Pending, ShippingStatus = ShippingStatus.NotYetShipped,
                PaymentMethodSystemName = paymentMethod, CustomerCurrencyCode = "CZK", CurrencyRate = 1, CustomerLanguageId = 1,
                OrderSubtotalInclTax = subtotal, OrderShippingInclTax = option.Rate, OrderTotal = subtotal + option.Rate,
                ShippingMethod = option.Name, ShippingRateComputationMethodSystemName = option.ShippingRateComputationMethodSystemName,
                CreatedOnUtc = DateTime.UtcNow
            };
            await orders.InsertAsync(order);
            // The Id exists only after the insert, so the custom number is set afterwards from
            // that Id.
            order.CustomOrderNumber = order.Id.ToString();
            // One OrderItem per cart line with the product's current price and unit weight. The
            // admin panel multiplies this weight by Quantity, so three torches show 0,3.
            foreach (var (item, product) in lines)
                await services.GetRequiredService<IRepository<OrderItem>>().InsertAsync(new OrderItem
                {
                    OrderId = order.Id, ProductId = product.Id, Quantity = item.Quantity,
                    UnitPriceInclTax = product.Price, PriceInclTax = product.Price * item.Quantity, ItemWeight = product.Weight
                });
            // Handlers subscribed to OrderPlacedEvent run as they would after a normal checkout.
            // They see the order after its items were stored.
            await services.GetRequiredService<IEventPublisher>().PublishAsync(new OrderPlacedEvent(order));
            orderId = order.Id;
        });
        return orderId;
    }

    /// <summary>
    /// A customer's order of one head torch, shipped to the PPL parcel shop picked at checkout.
    /// </summary>
    private static async Task<int> PickupOrderAsync(Shop shop, string paymentMethod = "Payments.CashOnDelivery")
    {
        // Product 3 is the head torch reached at /celovka-usb-c.
        var (customer, _) = await ToShippingMethodAsync(shop, "/celovka-usb-c", 3);
        // The pickup point must be saved before the option is selected; the pickup-point test
        // shows the point is dropped when a non-pickup option is chosen.
        await SavePickupPointAsync(customer);
        await SelectShippingAsync(customer, Pickup);
        return await PlaceOrderAsync(shop, paymentMethod);
    }

    /// <summary>
    /// The administrator adds a shipment to the order as the add-shipment page does with PPL's
    /// panel on it: the panel's values are saved first, then the shipment is created.
    /// </summary>
    private static async Task<HttpResponseMessage> AddShipmentAsync(Browser admin, int orderId, Dictionary<string, string>? panel = null)
    {
        // The panel save and the shipment creation are both posted from the add-shipment page.
        var page = $"/Admin/Order/AddShipment/{orderId}";
        if (panel != null)
        {
            // Modifies the caller's dictionary; the save endpoint needs the order id among the
            // panel fields.
            panel["OrderId"] = orderId.ToString();
            var saved = await admin.PostFormAsync(page, panel, "/Admin/PPLShipment/SavePPLShipmentData");
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        }
        // Empty TrackingNumber: any tracking number comes from the plugin sending the shipment,
        // not from this form. Tests read the redirect target of the response as the shipment
        // details page, whose last path segment is the shipment id.
        return await admin.PostFormAsync(page, new() { ["OrderId"] = orderId.ToString(), ["TrackingNumber"] = "" });
    }

    private static async Task<Order> OrderAsync(Shop shop, int orderId)
    {
        // Set inside the callback; null! only satisfies the compiler until WithServicesAsync has
        // run it.
        Order order = null!;
        await shop.WithServicesAsync(async services => order = await services.GetRequiredService<IOrderService>().GetOrderByIdAsync(orderId));
        return order;
    }

    /// <summary>
    /// On no match Groups[1].Value is empty, so tests assert "" for shipments that were not sent to
    /// PPL.
    /// </summary>
    private static string TrackingNumber(string shipmentDetails) =>
        Regex.Match(shipmentDetails, "<td id=\"tracking-number\">([^<]*)</td>").Groups[1].Value;

    /// <summary>
    /// PDF string literals are written in parentheses, so tests look for "(text)" in the raw bytes.
    /// ASCII decoding turns any non-ASCII byte into '?', which is why every asserted label text is
    /// plain ASCII.
    /// </summary>
    private static async Task<string> PdfTextAsync(HttpResponseMessage response)
    {
        Assert.Equal("application/pdf", response.Content.Headers.ContentType!.MediaType);
        var text = System.Text.Encoding.ASCII.GetString(await response.Content.ReadAsByteArrayAsync());
        // Fails if the response is something else served as PDF, for example an HTML error page.
        Assert.StartsWith("%PDF-", text);
        return text;
    }

    /// <summary>
    /// The shipment's state as PPL reports it to the part's own credentials.
    /// </summary>
    private static async Task<string> PplStateAsync(string shipmentNumber)
    {
        // The trailing slash on BaseAddress keeps "/ppl" when the relative paths below are
        // resolved against it.
        using var client = new HttpClient { BaseAddress = new Uri(OutsideServers.Address + "/ppl/") };
        // Client-credentials token request with the default credentials, fixed here so the check
        // does not depend on the shop's current settings.
        var token = await client.PostAsync("login/getAccessToken", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials", ["client_id"] = "ppl-demo-client", ["client_secret"] = "ppl-demo-secret"
        }));
        var accessToken = System.Text.Json.JsonDocument.Parse(await token.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString();
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        // The query takes shipment numbers and returns a JSON array; only the first element's
        // state is read.
        var found = System.Text.Json.JsonDocument.Parse(await client.GetStringAsync($"shipment?ShipmentNumbers={shipmentNumber}"));
        return found.RootElement[0].GetProperty("shipmentState").GetString()!;
    }

    /// <summary>
    /// One torch: the cheapest pickup tier that fits costs 75 and the home tier 212. The page must
    /// also load the PPL map stylesheet, the checkout script and the icon path the script uses.
    /// </summary>
    [Fact]
    public async Task The_checkout_offers_the_tightest_pickup_and_home_tiers_that_fit_the_cart()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var (customer, page) = await ToShippingMethodAsync(shop, "/celovka-usb-c", 3);
        // Order and full labels are compared, so an extra PPL option or a changed rate fails the
        // test.
        Assert.Equal(new[] { $"{Pickup} (75,00)", $"{Home} (212,00)" }, PplOptions(page));
        Assert.Contains("<link href=\"https://www.ppl.cz/sources/map/main.css\"", page);
        Assert.Contains($"<script src=\"/Plugins/{SystemName}/Presentation/Scripts/ppl-shipping.js\"></script>", page);
        Assert.Contains($"window.pplIconUrl = \"/Plugins/{SystemName}/Resources/pplThumb.png\";", page);

        // A product of the admin pages has no weight: it counts the default 1 kg beside 46
        // headlamps (4,6 kg), over the 5 kg of the home tier above.
        await admin.PostFormAsync("/Admin/Product/Create", new() { ["Name"] = "Skladová paleta", ["Price"] = "4900", ["Published"] = "true" });
        // The same cart as the step above (a product id 3 already in the cart), so 45 more torches
        // make 46.
        await customer.PostFormAsync("/celovka-usb-c", new() { ["quantity"] = "45" }, "/addproducttocart/details/3/1");
        // Product 4 is taken to be the product just created through the admin pages.
        await customer.PostFormAsync("/celovka-usb-c", new() { ["quantity"] = "1" }, "/addproducttocart/details/4/1");
        // Only the absence of the 212 home tier is asserted; whether another home tier is offered
        // is left open.
        Assert.DoesNotContain($"{Home} (212,00)", PplOptions(await customer.GetPageAsync("/checkout/shippingmethod")));
    }

    /// <summary>
    /// Before ConfigureAsync the plugin is disabled: no PPL options, and a message on the page.
    /// After configuring, a Slovak address (country id 2) switches the rates to the SK options.
    /// </summary>
    [Fact]
    public async Task Rates_follow_the_destination_country_the_package_size_and_the_switch()
    {
        await using var shop = new Shop();
        var (_, disabled) = await ToShippingMethodAsync(shop, "/celovka-usb-c", 3);
        Assert.Empty(PplOptions(disabled));
        Assert.Contains("PPL shipping is disabled", disabled);

        await ConfigureAsync(shop);
        // Country id 2 is the Slovak country in the seeded data, which is why SK options appear.
        var (_, slovakia) = await ToShippingMethodAsync(shop, "/celovka-usb-c", 3, newShippingAddress: new()
        {
            ["ShippingNewAddress.FirstName"] = "Ján", ["ShippingNewAddress.LastName"] = "Kováč", ["ShippingNewAddress.Email"] = "jan.kovac@example.sk",
            ["ShippingNewAddress.CountryId"] = "2", ["ShippingNewAddress.City"] = "Bratislava", ["ShippingNewAddress.Address1"] = "Obchodná 5",
            ["ShippingNewAddress.ZipPostalCode"] = "81106", ["ShippingNewAddress.PhoneNumber"] = "+421 900 123 456"
        });
        Assert.Equal(new[] { "PPL - výdejní místa a boxy (SK) (101,00)", "PPL - balík na adresu (SK) (277,00)" }, PplOptions(slovakia));

        // Trekking poles (1.35 m) are longer than any option's dimension formula allows.
        var (_, poles) = await ToShippingMethodAsync(shop, "/trekove-hole", 2);
        // Product 2 is the trekking poles. No option offered means no tier's dimension formula
        // accepted the cart.
        Assert.Empty(PplOptions(poles));
    }

    /// <summary>
    /// Each round re-saves settings through ConfigureAsync and calls TestConnection again: a valid
    /// secret, a secret the server refuses, and an empty secret.
    /// </summary>
    [Fact]
    public async Task The_admin_tests_the_connection_and_is_told_what_is_wrong()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var ok = await admin.PostFormAsync(Configure, new(), "/Admin/PPL/TestConnection");
        Assert.Equal("{\"success\":true,\"message\":\"Spojení s PPL API funguje.\"}", Regex.Unescape(await ok.Content.ReadAsStringAsync()));

        await ConfigureAsync(shop, clientSecret: "wrong");
        var refused = Regex.Unescape(await (await admin.PostFormAsync(Configure, new(), "/Admin/PPL/TestConnection")).Content.ReadAsStringAsync());
        Assert.Contains("\"success\":false", refused);
        // The server's own error code reaches the admin in the message.
        Assert.Contains("invalid_client", refused);

        await ConfigureAsync(shop, clientSecret: "");
        var missing = Regex.Unescape(await (await admin.PostFormAsync(Configure, new(), "/Admin/PPL/TestConnection")).Content.ReadAsStringAsync());
        // Empty secret: the plugin reports the missing value itself, and the exact JSON is
        // compared.
        Assert.Equal("{\"success\":false,\"message\":\"Není vyplněn client secret.\"}", missing);
    }

    /// <summary>
    /// Installing seeds eight options, counted by their edit links on the configuration page.
    /// Creating an option adds one, and duplicating it adds a copy with a new id. Deleting both
    /// brings the count back to eight.
    /// </summary>
    [Fact]
    public async Task Install_seeds_the_options_and_the_admin_creates_edits_duplicates_and_deletes_one()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        Assert.Equal(8, Regex.Matches(await admin.GetPageAsync(Configure), "/Admin/PPLShippingOption/Edit/").Count);

        // Weight uses the comma decimal form; the formula uses placeholders for the package's
        // dimensions and a dot decimal.
        var created = await admin.PostFormAsync("/Admin/PPLShippingOption/Create", new()
        {
            ["InternalName"] = "CZ - obálka", ["PublicName"] = "PPL - obálka (CZ)", ["PublicDescription"] = "Malé zásilky.",
            ["TargetCountryIso2"] = "CZ", ["Enabled"] = "true", ["PickupPoint"] = "true", ["MaxWeight"] = "0,5", ["Price"] = "49",
            ["AllowedDimensionsFormula"] = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 0.3", ["DisplayOrder"] = "0"
        });
        Assert.Equal(Configure, created.RequestMessage!.RequestUri!.AbsolutePath);
        // Takes the first edit link after the new row's internal-name cell; this is the created
        // option's id.
        var id = Regex.Match(await created.Content.ReadAsStringAsync(), "CZ - obálka</td>(?:.|\\n)*?/Admin/PPLShippingOption/Edit/(\\d+)").Groups[1].Value;

        // The lighter tier is now the tightest pickup option for a head torch.
        var (_, page) = await ToShippingMethodAsync(shop, "/celovka-usb-c", 3);
        // The 49 tier (0,5 kg) now replaces the 75 tier for one torch, while the home option stays
        // unchanged.
        Assert.Equal(new[] { "PPL - obálka (CZ) (49,00)", $"{Home} (212,00)" }, PplOptions(page));

        // No formula field is posted; the test checks only that the new price is shown in the
        // list.
        var edited = await admin.PostFormAsync($"/Admin/PPLShippingOption/Edit/{id}", new()
        {
            ["Id"] = id, ["InternalName"] = "CZ - obálka", ["PublicName"] = "PPL - obálka (CZ)", ["TargetCountryIso2"] = "CZ", ["Enabled"] = "true",
            ["PickupPoint"] = "true", ["MaxWeight"] = "0,5", ["Price"] = "59,50", ["DisplayOrder"] = "0"
        });
        Assert.Contains("<td>59,50</td>", await edited.Content.ReadAsStringAsync());

        // Posts the edit form to Duplicate; the response ends on the copy's edit page.
        var duplicated = await admin.PostFormAsync($"/Admin/PPLShippingOption/Edit/{id}", new()
        {
            ["Id"] = id, ["InternalName"] = "CZ - obálka", ["PublicName"] = "PPL - obálka (CZ)", ["TargetCountryIso2"] = "CZ", ["Enabled"] = "true",
            ["PickupPoint"] = "true", ["MaxWeight"] = "0,5", ["Price"] = "59,50", ["DisplayOrder"] = "0"
        }, "/Admin/PPLShippingOption/Duplicate");
        var copy = duplicated.RequestMessage!.RequestUri!.AbsolutePath;
        Assert.Matches("^/Admin/PPLShippingOption/Edit/\\d+$", copy);
        Assert.NotEqual($"/Admin/PPLShippingOption/Edit/{id}", copy);
        // Eight seeded options plus the created one plus its copy.
        Assert.Equal(10, Regex.Matches(await admin.GetPageAsync(Configure), "/Admin/PPLShippingOption/Edit/").Count);

        await admin.PostFormAsync(Configure, new(), $"/Admin/PPLShippingOption/Delete/{id}");
        // Copy's id from the last segment of its edit-page path.
        await admin.PostFormAsync(Configure, new(), "/Admin/PPLShippingOption/Delete/" + copy.Split('/').Last());
        Assert.Equal(8, Regex.Matches(await admin.GetPageAsync(Configure), "/Admin/PPLShippingOption/Edit/").Count);
    }

    /// <summary>
    /// Needs no plugin settings: the Sales menu carries the PPL shipment list and the configuration
    /// link on a fresh shop.
    /// </summary>
    [Fact]
    public async Task The_admin_menu_links_the_configuration_and_the_shipment_list()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var dashboard = await admin.GetPageAsync("/Admin");
        Assert.Matches("<li data-system-name=\"Sales\">(?:.|\\n)*<a href=\"/Admin/PPLShipmentManagement/List\" class=\"fas fa-shipping-fast\">PPL zásilky</a>", dashboard);
        Assert.Contains("<a href=\"/Admin/PPL/Configure\" class=\"fas fa-cog\">Konfigurace</a>", dashboard);
        Assert.Contains("<h1>Zásilky dopravce PPL</h1>", await admin.GetPageAsync("/Admin/PPLShipmentManagement/List"));
    }

    /// <summary>
    /// The option-types JSON is keyed by public option name and includes SK options even for a
    /// Czech address. An incomplete point is rejected. A saved point stays on the customer only
    /// while a PPL pickup option is selected, and choosing the home option removes it.
    /// </summary>
    [Fact]
    public async Task The_pickup_point_picked_at_checkout_is_kept_only_while_a_ppl_pickup_option_is_chosen()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        var (customer, _) = await ToShippingMethodAsync(shop, "/celovka-usb-c", 3);
        var types = await customer.GetPageAsync("/PPLCheckout/GetPplOptionTypes");
        Assert.Contains("\"countryIso2\":\"SK\"", types);
        Assert.True(System.Text.Json.JsonDocument.Parse(types).RootElement.TryGetProperty(Pickup, out _));

        var incomplete = await customer.PostFormAsync("/checkout/shippingmethod", new() { ["Id"] = "KM12345678" }, "/PPLCheckout/SavePickupPoint");
        Assert.Equal(HttpStatusCode.BadRequest, incomplete.StatusCode);

        // Reads the point straight from customer 2's attributes for store 1; null means none is
        // kept.
        async Task<PickupPoint?> SelectedPointAsync()
        {
            PickupPoint? point = null;
            await shop.WithServicesAsync(async services => point = await services.GetRequiredService<IGenericAttributeService>().GetAttributeAsync<PickupPoint>(
                await services.GetRequiredService<ICustomerService>().GetCustomerByIdAsync(2), NopCustomerDefaults.SelectedPickupPointAttribute, 1));
            return point;
        }

        Assert.Equal(HttpStatusCode.OK, (await SavePickupPointAsync(customer)).StatusCode);
        await SelectShippingAsync(customer, Pickup);
        var point = await SelectedPointAsync();
        // The point is stored with the plugin as its provider, which is how it is tied to PPL.
        Assert.Equal(("KM12345678", SystemName), (point!.Id, point.ProviderSystemName));

        await SelectShippingAsync(customer, Home);
        Assert.Null(await SelectedPointAsync());
    }

    /// <summary>
    /// The panel for a PPL pickup order shows the point's code and address, the customer's name and
    /// prefilled price, weight and currency.
    /// </summary>
    [Fact]
    public async Task A_placed_order_takes_the_pickup_point_and_the_admin_panel_offers_it_for_the_shipment()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var orderId = await PickupOrderAsync(shop);

        var panel = await admin.GetPageAsync($"/Admin/PPLShipment/_ShipmentConfigurationPPL?orderId={orderId}");
        Assert.Contains("<td>KM12345678</td>", panel);
        Assert.Contains("<td>Vodičkova 30, Praha, 11000</td>", panel);
        Assert.Contains("<td>Jan Novák</td>", panel);
        Assert.Matches("id=\"PPLShippingPrice\" name=\"PPLShippingPrice\" value=\"75", panel);
        // The prefill starts with the shipping rate 75 and weight 0,1 for one torch; Matches
        // accepts any digits that follow.
        Assert.Matches("id=\"PPLWeight\" name=\"PPLWeight\" value=\"0,1", panel);
        Assert.Contains("id=\"PPLCurrency\" name=\"PPLCurrency\" value=\"CZK\"", panel);

        // An order of another carrier gets no panel.
        Assert.Equal("", await admin.GetPageAsync("/Admin/PPLShipment/_ShipmentConfigurationPPL?orderId=1"));
        Assert.Contains($"/Plugins/{SystemName}/Presentation/Scripts/ppl-addshipment.js", await admin.GetPageAsync($"/Admin/Order/AddShipment/{orderId}"));
    }

    /// <summary>
    /// Three torches prefill 3 × 0,1 = 0,3 kg. A saved COD amount then replaces the prefill when
    /// the panel is shown again.
    /// </summary>
    [Fact]
    public async Task The_panel_weighs_every_unit_and_shows_the_cash_on_delivery_amount_saved_in_it()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var (customer, _) = await ToShippingMethodAsync(shop, "/celovka-usb-c", 3, quantity: 3);
        await SavePickupPointAsync(customer);
        await SelectShippingAsync(customer, Pickup);
        var orderId = await PlaceOrderAsync(shop);
        var panel = $"/Admin/PPLShipment/_ShipmentConfigurationPPL?orderId={orderId}";
        Assert.Matches("id=\"PPLWeight\" name=\"PPLWeight\" value=\"0,3\"", await admin.GetPageAsync(panel));

        // Saves panel values through the endpoint AddShipmentAsync also uses, without creating a
        // shipment.
        await admin.PostFormAsync($"/Admin/Order/AddShipment/{orderId}", new()
        {
            ["OrderId"] = orderId.ToString(), ["PPLUseCashOnDelivery"] = "true", ["PPLCashOnDeliveryAmount"] = "500", ["PPLWeight"] = "0,3"
        }, "/Admin/PPLShipment/SavePPLShipmentData");
        Assert.Matches("id=\"PPLCashOnDeliveryAmount\" name=\"PPLCashOnDeliveryAmount\" value=\"500\"", await admin.GetPageAsync(panel));
    }

    [Fact]
    public async Task Adding_a_shipment_sends_it_to_PPL_with_the_panels_values_and_prints_its_label()
    {
        await using var shop = new Shop();
        // Naming the order's payment method as cash on delivery makes the shipment a COD one,
        // which shows in the product code below.
        var admin = await ConfigureAsync(shop, cashOnDelivery: "Payments.CashOnDelivery");
        var orderId = await PickupOrderAsync(shop);

        // All panel fields are saved before the shipment is created, so the sent shipment takes
        // these values and not the prefilled ones.
        var details = await AddShipmentAsync(admin, orderId, new()
        {
            ["PPLShippingPrice"] = "75", ["PPLCurrency"] = "CZK", ["PPLUseCashOnDelivery"] = "true", ["PPLCashOnDeliveryAmount"] = "724,50",
            ["PPLWeight"] = "0,4", ["PPLSpecifyDimensions"] = "true", ["PPLLength"] = "100", ["PPLWidth"] = "80", ["PPLHeight"] = "60", ["PPLNote"] = "Křehké"
        });
        var page = await details.Content.ReadAsStringAsync();
        var number = TrackingNumber(page);
        // PPL shipment numbers from the server are eleven digits starting with 4.
        Assert.Matches("^4\\d{10}$", number);
        Assert.Contains($"<td id=\"tracking-url\">https://www.ppl.cz/vyhledat-zasilku?shipmentId={number}</td>", page);
        Assert.Contains("The shipment was sent to PPL to proccess the request.", page);
        // Sending the shipment moves the order from Pending to Processing.
        Assert.Equal(OrderStatus.Processing, (await OrderAsync(shop, orderId)).OrderStatus);

        // Redirect to the shipment details page; its last path segment is the shipment id the
        // label links use.
        var shipmentId = details.RequestMessage!.RequestUri!.AbsolutePath.Split('/').Last();
        Assert.Contains($"href=\"/Admin/PPLShipment/PrintLabel?shipmentId={shipmentId}\"", page);
        var label = await PdfTextAsync(await admin.GetAsync($"/Admin/PPLShipment/PrintLabel?shipmentId={shipmentId}"));
        Assert.Contains($"(Shipment {number})", label);
        Assert.Contains("(Product PPL_PARCELSHOP_COD)", label);
        // Label text drops diacritics: Vodičkova becomes Vodickova, and the ASCII decoding in
        // PdfTextAsync depends on that.
        Assert.Contains("(Vodickova 30)", label);
        Assert.Contains("(11000 Praha)", label);
        Assert.Contains("(Parcel shop KM12345678)", label);
        // The panel's 724,50 is printed with a dot and the currency code.
        Assert.Contains("(COD 724.50 CZK)", label);
    }

    /// <summary>
    /// Home delivery: the label carries the customer's own name and address with no parcel shop and
    /// no COD, because no COD method is configured. Adding a shipment to another carrier's order
    /// sends nothing and offers no PPL label.
    /// </summary>
    [Fact]
    public async Task Home_delivery_sends_the_customers_own_address_and_an_order_of_another_carrier_is_not_sent()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var (customer, _) = await ToShippingMethodAsync(shop, "/celovka-usb-c", 3);
        // This endpoint is called with a GET and must answer OK before the home option is chosen.
        Assert.Equal(HttpStatusCode.OK, (await customer.GetAsync("/PPLCheckout/SaveShippingAddressAsPickupPoint")).StatusCode);
        await SelectShippingAsync(customer, Home);
        var orderId = await PlaceOrderAsync(shop);

        var details = await AddShipmentAsync(admin, orderId);
        var shipmentId = details.RequestMessage!.RequestUri!.AbsolutePath.Split('/').Last();
        var label = await PdfTextAsync(await admin.GetAsync($"/Admin/PPLShipment/PrintLabel?shipmentId={shipmentId}"));
        // PPL_CONNECT is the product code expected when there is neither a parcel shop nor COD.
        Assert.Contains("(Product PPL_CONNECT)", label);
        Assert.Contains("(Jan Novak)", label);
        Assert.Contains("(Kounicova 12)", label);
        Assert.DoesNotContain("Parcel shop", label);
        Assert.DoesNotContain("COD", label);

        var other = await (await AddShipmentAsync(admin, 1)).Content.ReadAsStringAsync();
        // Empty means no tracking number: the shipment was created without being sent to PPL.
        Assert.Equal("", TrackingNumber(other));
        Assert.DoesNotContain("/Admin/PPLShipment/PrintLabel", other);
    }

    /// <summary>
    /// A Slovak pickup order with a COD method configured and no panel values saved. The shipment
    /// uses the cross-border parcel shop COD product, and the COD amount is converted to euros.
    /// </summary>
    [Fact]
    public async Task A_slovak_pickup_with_cash_on_delivery_goes_cross_border_in_euros()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, cashOnDelivery: "Payments.CashOnDelivery");
        var (customer, _) = await ToShippingMethodAsync(shop, "/celovka-usb-c", 3, newShippingAddress: new()
        {
            ["ShippingNewAddress.FirstName"] = "Ján", ["ShippingNewAddress.LastName"] = "Kováč", ["ShippingNewAddress.Email"] = "jan.kovac@example.sk",
            ["ShippingNewAddress.CountryId"] = "2", ["ShippingNewAddress.City"] = "Bratislava", ["ShippingNewAddress.Address1"] = "Obchodná 5",
            ["ShippingNewAddress.ZipPostalCode"] = "81106", ["ShippingNewAddress.PhoneNumber"] = "+421 900 123 456"
        });
        // Posted without FormattedAddress; the point is still accepted and saved.
        await customer.PostFormAsync("/checkout/shippingmethod", new()
        {
            ["Id"] = "KM45678901", ["Name"] = "PPL Parcelshop Obchodná", ["Street"] = "Obchodná 5", ["City"] = "Bratislava", ["Zip"] = "81106",
            ["Country"] = "SK", ["IsPickupPoint"] = "true"
        }, "/PPLCheckout/SavePickupPoint");
        // SK pickup option chosen by its public name.
        await SelectShippingAsync(customer, "PPL - výdejní místa a boxy (SK)");
        var orderId = await PlaceOrderAsync(shop);

        // No panel: the COD amount comes from the order and not from saved panel values.
        var details = await AddShipmentAsync(admin, orderId);
        var shipmentId = details.RequestMessage!.RequestUri!.AbsolutePath.Split('/').Last();
        var label = await PdfTextAsync(await admin.GetAsync($"/Admin/PPLShipment/PrintLabel?shipmentId={shipmentId}"));
        Assert.Contains("(Product PPL_CB_PARCELSHOP_COD)", label);
        // 649 + 101 CZK at the shop's rate of 0.04 EUR.
        Assert.Contains("(COD 30.00 EUR)", label);
    }

    /// <summary>
    /// With an empty client secret, adding a shipment sends nothing: there is no tracking number,
    /// and PrintLabel redirects to the shop's own packaging slip PDF.
    /// </summary>
    [Fact]
    public async Task Without_api_credentials_the_shipment_stays_local_and_the_label_is_the_packaging_slip()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, clientSecret: "");
        var orderId = await PickupOrderAsync(shop);

        var details = await AddShipmentAsync(admin, orderId);
        Assert.Equal("", TrackingNumber(await details.Content.ReadAsStringAsync()));
        var shipmentId = details.RequestMessage!.RequestUri!.AbsolutePath.Split('/').Last();
        var slip = await admin.GetAsync($"/Admin/PPLShipment/PrintLabel?shipmentId={shipmentId}");
        // PathAndQuery of the final request shows that PrintLabel redirected to the packaging
        // slip.
        Assert.Equal($"/Admin/Order/PdfPackagingSlip?shipmentId={shipmentId}", slip.RequestMessage!.RequestUri!.PathAndQuery);
        Assert.Contains($"(Packaging slip - shipment {shipmentId})", await PdfTextAsync(slip));
    }

    /// <summary>
    /// Deleting a sent shipment cancels it at PPL and returns the order to Pending. The next
    /// shipment gets a new number.
    /// </summary>
    [Fact]
    public async Task Deleting_the_shipment_cancels_it_at_PPL_and_the_next_one_is_sent_anew()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var orderId = await PickupOrderAsync(shop);
        var details = await AddShipmentAsync(admin, orderId);
        var first = TrackingNumber(await details.Content.ReadAsStringAsync());
        var shipmentId = details.RequestMessage!.RequestUri!.AbsolutePath.Split('/').Last();

        // Posted from the shipment details page; after deletion the browser ends on the order's
        // edit page.
        var deleted = await admin.PostFormAsync($"/Admin/Order/ShipmentDetails/{shipmentId}", new() { ["id"] = shipmentId }, "/Admin/Order/DeleteShipment");
        Assert.Equal($"/Admin/Order/Edit/{orderId}", deleted.RequestMessage!.RequestUri!.AbsolutePath);
        // Checked with PPL directly rather than through any shop page.
        Assert.Equal("Canceled", await PplStateAsync(first));
        Assert.Equal(OrderStatus.Pending, (await OrderAsync(shop, orderId)).OrderStatus);

        var second = TrackingNumber(await (await AddShipmentAsync(admin, orderId)).Content.ReadAsStringAsync());
        Assert.Matches("^4\\d{10}$", second);
        Assert.NotEqual(first, second);
    }

    /// <summary>
    /// Moves the shipment on the PPL server through a series of status codes and runs the sync task
    /// after each move. The order becomes Shipped and then Delivered and Complete, and the shipment
    /// page lists each event once.
    /// </summary>
    [Fact]
    public async Task The_status_task_follows_the_shipment_until_the_customer_picks_it_up()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var orderId = await PickupOrderAsync(shop);
        var details = await AddShipmentAsync(admin, orderId);
        var shipmentPage = details.RequestMessage!.RequestUri!.AbsolutePath;
        // Looks up the scheduled task's id so it can be run on demand from the task list.
        var taskId = await shop.TaskIdAsync("UpdatePPLStatusesTask");

        // The task's result message must report completion each time; a failed sync fails the test
        // here.
        async Task RunAsync() => Assert.Contains("PPL - shipment status sync: done",
            await (await admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = taskId }, "/Admin/ScheduleTask/RunNow")).Content.ReadAsStringAsync());

        // The carrier moves the shipment on, the task runs after each step.
        var number = TrackingNumber(await details.Content.ReadAsStringAsync());
        using var carrier = new HttpClient();
        async Task MoveAsync(string code)
        {
            // The server's status endpoint sets the shipment's current code, here for the shipment
            // number the shop received.
            Assert.Equal(HttpStatusCode.OK, (await carrier.PostAsync($"{OutsideServers.Address}/ppl/shipment/{number}/status?code={code}", null)).StatusCode);
            await RunAsync();
        }

        await MoveAsync("150");
        await MoveAsync("500");
        // After code 500 (on its way to the recipient) the order is Shipped.
        var order = await OrderAsync(shop, orderId);
        Assert.Equal(ShippingStatus.Shipped, order.ShippingStatus);
        await MoveAsync("343");
        await MoveAsync("450");
        // Extra run with no status change: the five-entry event list below shows that repeated
        // runs record no duplicate event.
        await RunAsync();
        order = await OrderAsync(shop, orderId);
        Assert.Equal(ShippingStatus.Delivered, order.ShippingStatus);
        Assert.Equal(OrderStatus.Complete, order.OrderStatus);

        var page = await admin.GetPageAsync(shipmentPage);
        // The third cell holds the code and the second the text, so each entry reads "code text".
        // For example "150 Zásilka převzata od odesílatele".
        var events = Regex.Matches(page, "<tr><td>[^<]*</td><td>([^<]*)</td><td>([^<]*)</td>").Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).ToList();
        Assert.Equal(new[]
        {
            "2 The shipment was sent to PPL to proccess the request.", "150 Zásilka převzata od odesílatele", "500 Zásilka je na cestě k příjemci",
            "343 Zásilka je uložena na výdejním místě", "450 Zásilka doručena"
        }, events);
        // The Delivered field of the shipment must have a value once code 450 has been synced.
        Assert.DoesNotMatch("<th>Delivered</th><td></td>", page);
        Assert.Contains("<td>Zásilka doručena</td>", await admin.GetPageAsync("/Admin/PPLShipmentManagement/List"));
    }

    /// <summary>
    /// Two pickup orders, each with a sent shipment. The list prints one label as a PDF and several
    /// as a zip, orders a collection for one shipment and cancels it.
    /// </summary>
    [Fact]
    public async Task The_shipment_list_prints_labels_and_orders_and_cancels_the_collection()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var numbers = new List<string>();
        // Each round places a new pickup order and adds its shipment; numbers keeps the tracking
        // numbers in creation order.
        foreach (var _ in new[] { 1, 2 })
            numbers.Add(TrackingNumber(await (await AddShipmentAsync(admin, await PickupOrderAsync(shop))).Content.ReadAsStringAsync()));

        const string list = "/Admin/PPLShipmentManagement/List";
        var page = await admin.GetPageAsync(list);
        // One checkbox per shipment row; the id is the shipment id.
        var ids = Regex.Matches(page, "name=\"selectedIds\" value=\"(\\d+)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(2, ids.Count);
        Assert.Contains($"<td>{numbers[0]}</td>", page);
        Assert.Contains("<td>The shipment was sent to PPL to proccess the request.</td>", page);

        var one = await PdfTextAsync(await admin.PostFormAsync(list, new() { ["selectedIds"] = ids[0] }, "/Admin/PPLShipmentManagement/BulkPrintLabels"));
        // ids[0] is printed but carries numbers[1]: the list shows the newest shipment first.
        Assert.Contains($"(Shipment {numbers[1]})", one);
        // Indexed field names bind both ids to the selectedIds list; one selected label gives a
        // PDF and two give a zip.
        var both = await admin.PostFormAsync(list, new() { ["selectedIds[0]"] = ids[0], ["selectedIds[1]"] = ids[1] }, "/Admin/PPLShipmentManagement/BulkPrintLabels");
        Assert.Equal("application/zip", both.Content.Headers.ContentType!.MediaType);

        var ordered = await (await admin.PostFormAsync(list, new() { ["selectedIds"] = ids[0] }, "/Admin/PPLShipmentManagement/BulkOrderPickup")).Content.ReadAsStringAsync();
        // A collection shows as a 36-character GUID followed by its date.
        var pickupDate = Regex.Match(ordered, "<td>[0-9a-f-]{36} (\\d{4}-\\d{2}-\\d{2})</td>");
        Assert.True(pickupDate.Success);
        // The collection date must be later than today's UTC date.
        Assert.True(DateTime.Parse(pickupDate.Groups[1].Value) > DateTime.UtcNow.Date);
        var cancelled = await (await admin.PostFormAsync(list, new() { ["selectedIds"] = ids[0] }, "/Admin/PPLShipmentManagement/BulkCancelPickup")).Content.ReadAsStringAsync();
        // After cancelling, no cell begins with a collection GUID.
        Assert.DoesNotMatch("<td>[0-9a-f-]{36} ", cancelled);
    }
}
