/*
 * Runs integration tests that drive a shop over HTTP as admin and customer to check the Geis
 * pallet shipping plugin from install through checkout, shipment export, labels, cancellation and
 * status sync. The helpers must be called in order. ConfigureAsync starts the outside servers and
 * points the plugin's API at them. ShippingMethodPageAsync fills the cart and addresses,
 * CheckoutAsync places the order and returns its id, and AddShipmentAsync exports a shipment.
 * Plugin types are found by full name among the loaded assemblies and used through reflection and
 * dynamic. GeisRowsAsync and ServiceAsync read state through the shop's service provider, and each
 * test builds and disposes its own Shop.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;

namespace Fendalia.Tests;

/// <summary>
/// 027: Geis pallet shipping: rates by delivery zone at checkout, the checkout choice linked to the
/// order, shipments exported to the Geis G-Service (stand-in) with labels, cancellation and the
/// status sync task.
/// </summary>
public class GeisShippingTests
{
    /// <summary>
    /// Serves as the plugin system name in admin forms, as the namespace prefix for the reflected
    /// plugin types and in the plugin's script paths.
    /// </summary>
    private const string SystemName = "Fendalia.Plugin.Shipping.Geis";
    /// <summary>
    /// The lightest option's public name; joined to SystemName with three underscores it forms the
    /// shippingoption value the checkout form posts.
    /// </summary>
    private const string UpTo50Kg = "Geis ČR - 1/2 paleta do 50 kg";

    /// <summary>
    /// Starts the outside servers before saving, because the saved ApiUrl points at
    /// OutsideServers.Address. Returns the signed-in admin browser so the caller can reuse it.
    /// Decimal values are written with a decimal comma, like the other decimal form values in these
    /// tests.
    /// </summary>
    private static async Task<Browser> ConfigureAsync(Shop shop, string clientCode = "GEIS-DEMO", string defaultWeight = "1")
    {
        await OutsideServers.EnsureStartedAsync();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await (await admin.PostFormAsync("/Admin/Geis/Configure", new()
        {
            ["ShippingEnabled"] = "true", ["ApiUrl"] = OutsideServers.Address + "/geis/GService.svc", ["ClientCode"] = clientCode,
            ["ClientPassword"] = "geis-demo-pass", ["DefaultWeight"] = defaultWeight, ["DefaultLength"] = "0,30",
            ["DefaultWidth"] = "0,30", ["DefaultHeight"] = "0,30"
        })).Content.ReadAsStringAsync();
        // The message only proves the form was accepted; the echoed ClientCode input below proves
        // the value was actually stored.
        Assert.Contains("Nastavení pluginu bylo uloženo.", saved);
        Assert.Contains($"id=\"ClientCode\" name=\"ClientCode\" value=\"{clientCode}\"", saved);
        return admin;
    }

    /// <summary>
    /// The customer with the given product in the cart goes through the address steps (shipping to
    /// the address given, else the address book's first) to the shipping method page.
    /// </summary>
    private static async Task<(Browser Customer, string Page)> ShippingMethodPageAsync(Shop shop, int quantity = 30, int productId = 1,
        string? zip = null)
    {
        // The cart is not emptied between calls, so a second call in the same test adds to what
        // the first left behind.
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        // The product page path stays the backpack's for any productId; only the action path picks
        // the product and the first number in it.
        await customer.PostFormAsync("/horsky-batoh-30-l", new() { ["quantity"] = quantity.ToString() }, $"/addproducttocart/details/{productId}/1");
        await customer.PostFormAsync("/checkout/billingaddress", new() { ["addressId"] = "1" }, "/checkout/selectbillingaddress");
        // With no zip the address book's first address is used, which the later tests show to be
        // Kounicova 12, 602 00 in Brno. Otherwise a new Říčany address with the given zip is
        // posted.
        var response = zip == null
            ? await customer.PostFormAsync("/checkout/shippingaddress", new() { ["addressId"] = "1" }, "/checkout/selectshippingaddress")
            : await customer.PostFormAsync("/checkout/shippingaddress", new()
            {
                ["ShippingNewAddress.FirstName"] = "Jan", ["ShippingNewAddress.LastName"] = "Novák", ["ShippingNewAddress.Email"] = Shop.CustomerEmail,
                ["ShippingNewAddress.CountryId"] = "1", ["ShippingNewAddress.City"] = "Říčany", ["ShippingNewAddress.Address1"] = "Masarykovo nám. 1",
                ["ShippingNewAddress.ZipPostalCode"] = zip, ["ShippingNewAddress.PhoneNumber"] = "+420 777 123 456"
            });
        // RequestMessage holds the final request after redirects, so this asserts that the address
        // steps ended on the shipping method page.
        Assert.Equal("/checkout/shippingmethod", response.RequestMessage!.RequestUri!.AbsolutePath);
        return (customer, await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Chooses the Geis option at the shipping method page as its script does (the shipping address
    /// recorded as the Geis delivery choice first), then pays by QR payment and confirms the order.
    /// </summary>
    private static async Task<int> CheckoutAsync(Browser customer)
    {
        // Must come before the option is posted: this call creates the plugin's draft row (status
        // Created, no order) that the order is later linked to.
        Assert.Equal(HttpStatusCode.OK, (await customer.GetAsync("/GeisCheckout/SaveShippingAddressAsPickupPoint")).StatusCode);
        var chosen = await customer.PostFormAsync("/checkout/shippingmethod", new() { ["shippingoption"] = $"{UpTo50Kg}___{SystemName}" });
        Assert.Equal("/checkout/paymentmethod", chosen.RequestMessage!.RequestUri!.AbsolutePath);
        await customer.PostFormAsync("/checkout/paymentmethod", new() { ["paymentmethod"] = "Fendalia.Plugin.Payments.QRPayment" });
        var completed = await customer.PostFormAsync("/checkout/confirm", new());
        // The confirm step redirects to a completion page whose last path segment is the new order
        // id.
        return int.Parse(completed.RequestMessage!.RequestUri!.Segments.Last());
    }

    /// <summary>
    /// The plugin's checkout and shipment records (GeisShipment), newest last.
    /// </summary>
    private static async Task<List<dynamic>> GeisRowsAsync(Shop shop, string entity = "GeisShipment")
    {
        var rows = new List<dynamic>();
        await shop.WithServicesAsync(services =>
        {
            // Looks the entity type up by full name in every loaded assembly and takes the first
            // match. First throws if no assembly defines it.
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType($"{SystemName}.Domain.{entity}")).First(t => t != null)!;
            var repository = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(type));
            // Reads the repository's Table property by reflection and materializes it inside the
            // services callback, so the rows are loaded before that callback returns. Rows are
            // dynamic, so callers read properties by name and cast them.
            rows.AddRange(((IQueryable<object>)repository.GetType().GetProperty("Table")!.GetValue(repository)!).AsEnumerable());
            return Task.CompletedTask;
        });
        return rows;
    }

    /// <summary>
    /// WithServicesAsync returns no value, so the result is captured in a local through the
    /// closure. It stays default if the callback never runs.
    /// </summary>
    private static async Task<T> ServiceAsync<T>(Shop shop, Func<IServiceProvider, Task<T>> read)
    {
        T value = default!;
        await shop.WithServicesAsync(async services => value = await read(services));
        return value;
    }

    /// <summary>
    /// The admin adds a shipment to the order on the add-shipment page; answers the shipment details page.
    /// </summary>
    private static async Task<(int ShipmentId, string Page)> AddShipmentAsync(Browser admin, int orderId)
    {
        // Posting just OrderId creates the shipment; the response's final URL is the shipment
        // details page, whose last segment is the shipment id.
        var added = await admin.PostFormAsync($"/Admin/Order/AddShipment/{orderId}", new() { ["OrderId"] = orderId.ToString() });
        var id = int.Parse(added.RequestMessage!.RequestUri!.Segments.Last());
        return (id, await added.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Yields an empty string when the cell is missing, because a failed match's group value is
    /// empty; the refused export test relies on this.
    /// </summary>
    private static string TrackingNumber(string shipmentPage) =>
        Regex.Match(shipmentPage, "<td id=\"tracking-number\">([^<]*)</td>").Groups[1].Value;

    /// <summary>
    /// Resolves the task's id from its type name and runs it through RunNow, returning the task
    /// list page that carries the run's result text.
    /// </summary>
    private static async Task<string> RunStatusSyncAsync(Shop shop, Browser admin) =>
        await (await admin.PostFormAsync("/Admin/ScheduleTask/List", new() { ["id"] = await shop.TaskIdAsync("UpdateGeisShipmentStatusesTask") },
            "/Admin/ScheduleTask/RunNow")).Content.ReadAsStringAsync();

    [Fact]
    public async Task Install_seeds_three_pallet_options_the_disabled_settings_and_the_sync_task_and_uninstall_removes_them()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var configure = await admin.GetPageAsync("/Admin/Geis/Configure");
        Assert.Contains("value=\"https://gservice.geis.cz/GService.svc\"", configure);
        // Fails if a checked attribute comes before the ShippingEnabled id in the same tag, so the
        // seeded setting must be off.
        Assert.DoesNotMatch("checked=\"checked\"[^>]*id=\"ShippingEnabled\"", configure);
        Assert.Equal(new[] { "Geis ČR - paleta", "Geis ČR - 1/2 paleta", UpTo50Kg },
            (await GeisRowsAsync(shop, "GeisShippingOption")).Select(o => (string)o.PublicName));
        Assert.Contains("Geis - shipment status sync", await admin.GetPageAsync("/Admin/ScheduleTask/List"));
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        // The configure page is requested as a customer; its default API URL must not appear, so
        // that page is not rendered to non-admins.
        Assert.DoesNotContain("gservice.geis.cz", await (await customer.GetAsync("/Admin/Geis/Configure")).Content.ReadAsStringAsync());

        await admin.PostFormAsync("/Admin/Plugin/List", new() { ["systemName"] = SystemName }, "/Admin/Plugin/Uninstall");
        Assert.DoesNotContain("Geis - shipment status sync", await admin.GetPageAsync("/Admin/ScheduleTask/List"));
        // Uninstall must remove every setting whose name starts with GeisSettings., not just the
        // schedule task.
        Assert.False(await ServiceAsync(shop, services => Task.FromResult(services.GetRequiredService<IRepository<global::Nop.Core.Domain.Configuration.Setting>>()
            .Table.Any(s => s.Name.StartsWith("GeisSettings.")))));
    }

    [Fact]
    public async Task The_checkout_offers_the_geis_option_of_the_cart_weight_priced_by_the_zone_of_the_address()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        // 30 backpacks of 1.2 kg from the Prague warehouse to Brno: 36 kg, zone 3.
        var (_, page) = await ShippingMethodPageAsync(shop);
        Assert.Contains($"value=\"{UpTo50Kg}___{SystemName}\"", page);
        // 36 kg fits only the up-to-50-kg half pallet, so that option is listed alone. Its zone 3
        // price appears with a decimal comma.
        Assert.Contains($"{UpTo50Kg} (844,00)", page);
        Assert.DoesNotContain("Geis ČR - paleta", page);
        Assert.Contains($"/Plugins/{SystemName}/Scripts/geis-shipping.js", page);
        // Fetched with a fresh Browse() client, so the script is also served outside the checkout
        // session with a JavaScript content type.
        Assert.Equal("text/javascript", (await shop.Browse().GetAsync($"/Plugins/{SystemName}/Scripts/geis-shipping.js")).Content.Headers.ContentType!.MediaType);
    }

    [Fact]
    public async Task No_geis_option_is_offered_when_shipping_is_off_or_the_weight_fits_no_pallet_and_products_without_weight_count_the_default()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop, defaultWeight: "60");
        // A single 1.2 kg backpack fits no pallet, so no Geis option at all is listed.
        var (_, light) = await ShippingMethodPageAsync(shop, quantity: 1);
        Assert.DoesNotContain("Geis ČR", light);

        // A product of the admin pages has no weight: it counts the default 60 kg beside the backpack.
        await admin.PostFormAsync("/Admin/Product/Create", new() { ["Name"] = "Skladová paleta", ["Price"] = "4900", ["Published"] = "true" });
        // Cart now holds 1 backpack (1.2 kg) plus product 4 at the default 60 kg, 61.2 kg in all,
        // which the half pallet prices at 967.
        var (customer, page) = await ShippingMethodPageAsync(shop, quantity: 1, productId: 4);
        Assert.Contains("Geis ČR - 1/2 paleta (967,00)", page);
        // Twenty more backpacks (25,2 kg in all) take the cart past the 80 kg of the half pallet.
        await customer.PostFormAsync("/horsky-batoh-30-l", new() { ["quantity"] = "20" }, "/addproducttocart/details/1/1");
        var heavier = await customer.GetPageAsync("/checkout/shippingmethod");
        Assert.Contains("Geis ČR - paleta (", heavier);
        Assert.DoesNotContain("Geis ČR - 1/2 paleta (", heavier);

        // DefaultWeight is posted again beside the disabled flag, so only the enabled state
        // changes between the two checkouts.
        await admin.PostFormAsync("/Admin/Geis/Configure", new() { ["ShippingEnabled"] = "false", ["DefaultWeight"] = "60" });
        var (_, off) = await ShippingMethodPageAsync(shop, quantity: 1, productId: 4);
        Assert.Contains("<div class=\"warning\">Geis shipping is disabled</div>", off);
        Assert.DoesNotContain("Geis ČR", off);
    }

    [Fact]
    public async Task Zones_come_from_the_geis_routing_else_the_offline_depot_map_else_zone_2_and_are_kept_in_the_cache()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        // Builds a ZoneQuery through its constructor with the Prague origin first, then the
        // destination country and zip, the number 2 and the offline-only flag. It formats the
        // resolved zone as zone, source, depot code and route; an empty depot and route leave two
        // trailing spaces.
        async Task<string> ResolveAsync(string country, string zip, bool offlineOnly) => await ServiceAsync(shop, async services =>
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == SystemName);
            dynamic resolver = services.GetRequiredService(assembly.GetType($"{SystemName}.Helpers.IZoneResolver")!);
            var query = Activator.CreateInstance(assembly.GetType($"{SystemName}.Models.ZoneQuery")!, "CZ", "110 00", country, zip, 2, offlineOnly);
            dynamic zone = await resolver.ResolveAsync((dynamic)query!, CancellationToken.None);
            return $"{zone.Zone} {zone.Source} {zone.DepCode} {zone.Route}";
        });

        Assert.Equal("Z3 SoapDeliveryRouting BRN B01", await ResolveAsync("CZ", "602 00", false));
        // Offline-only skips the Geis routing call, so 70200 comes from the custom depot map with
        // no depot or route.
        Assert.Equal("Z4 CustomMap  ", await ResolveAsync("CZ", "70200", true));
        // Geis serves no route to 21000; the depot map places it in Prague.
        Assert.Equal("Z1 CustomMap  ", await ResolveAsync("CZ", "21000", false));
        // A German zip matches neither the routing nor the map, so the default zone 2 applies.
        Assert.Equal("Z2 HeuristicDefault  ", await ResolveAsync("DE", "10115", false));
        // Asks offline-only yet expects the routing answer. The test name attributes this to the
        // cache filled by the first "602 00" lookup.
        Assert.Equal("Z3 SoapDeliveryRouting BRN B01", await ResolveAsync("CZ", "60200", true));
    }

    [Fact]
    public async Task Placing_the_order_links_the_checkout_choice_to_it_with_the_package_data()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        var (customer, _) = await ShippingMethodPageAsync(shop);
        Assert.Equal(HttpStatusCode.OK, (await customer.GetAsync("/GeisCheckout/SaveShippingAddressAsPickupPoint")).StatusCode);
        // Before the order exists the draft holds only the address, taken from the address book's
        // first address.
        var draft = Assert.Single(await GeisRowsAsync(shop));
        Assert.Equal(("Created", null, "Kounicova 12", "602 00", "CZ"),
            ((string)draft.Status.ToString(), (int?)draft.OrderId, (string)draft.Street, (string)draft.Zip, (string)draft.Country));

        var orderId = await CheckoutAsync(customer);
        var row = Assert.Single(await GeisRowsAsync(shop));
        // After confirmation the same row is linked to the order. It records the third seeded
        // option, the 36 kg weight and the 844 price.
        Assert.Equal(("LinkedToNopOrder", orderId, 3, 36m, 844m, "CZK"), ((string)row.Status.ToString(), (int?)row.OrderId, (int?)row.ShippingMethodId,
            (decimal)row.Weight, (decimal)row.ShippingPrice, (string)row.Currency));
        // Cash on delivery is goods plus shipping: 30 × 1890 = 56700, plus 844 gives 57544.
        Assert.Equal(30 * 1890 + 844m, (decimal)row.CashOnDeliveryAmount);
    }

    [Fact]
    public async Task The_checkout_endpoints_record_a_pickup_point_and_list_the_pickup_option_names()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        var (customer, _) = await ShippingMethodPageAsync(shop);
        var point = new Dictionary<string, string> { ["Id"] = "GEIS-PRG-7", ["Name"] = "Geis Point Praha", ["Street"] = "Na Poříčí 3", ["City"] = "Praha", ["Zip"] = "110 00", ["Country"] = "CZ", ["IsPickupPoint"] = "true" };
        var saved = await customer.PostFormAsync("/checkout/shippingmethod", point, "/GeisCheckout/SavePickupPoint");
        Assert.Equal("{\"success\":true}", await saved.Content.ReadAsStringAsync());
        point["City"] = "";
        // An empty City is refused with 400, and the single row below still says Praha, so a
        // refused post leaves the stored point as it was.
        Assert.Equal(HttpStatusCode.BadRequest, (await customer.PostFormAsync("/checkout/shippingmethod", point, "/GeisCheckout/SavePickupPoint")).StatusCode);
        var row = Assert.Single(await GeisRowsAsync(shop));
        Assert.Equal(("GEIS-PRG-7", true, "Praha"), ((string)row.PickupPointId, (bool)row.IsPickupPoint, (string)row.City));
        // Reads the selected pickup point attribute of customer 2 for store 1; it must name this
        // plugin as provider.
        var selected = await ServiceAsync(shop, async services => await services.GetRequiredService<IGenericAttributeService>().GetAttributeAsync<PickupPoint>(
            await services.GetRequiredService<IRepository<Customer>>().GetByIdAsync(2), NopCustomerDefaults.SelectedPickupPointAttribute, 1));
        Assert.Equal(("GEIS-PRG-7", SystemName), (selected.Id, selected.ProviderSystemName));

        // Lists only options flagged as pickup points, so it stays empty until one is flagged.
        Assert.Equal("{}", await customer.GetPageAsync("/GeisCheckout/GetGeisOptionTypes"));
        await shop.WithServicesAsync(async services =>
        {
            dynamic options = services.GetRequiredService(AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == SystemName)
                .GetType($"{SystemName}.Interfaces.IGeisShippingOptionService")!);
            // Index 2 is the third seeded option, UpTo50Kg.
            var option = (await options.GetAllAsync())[2];
            option.PickupPoint = true;
            await options.UpdateAsync(option);
        });
        // Regex.Unescape turns the JSON's escaped non-ASCII characters back so the option name can
        // be compared as written.
        Assert.Equal($"{{\"{UpTo50Kg}\":true}}", Regex.Unescape(await customer.GetPageAsync("/GeisCheckout/GetGeisOptionTypes")));
    }

    [Fact]
    public async Task The_admin_shipment_panel_saves_the_package_data_and_the_new_shipment_is_exported_with_it_tracked_and_labelled()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var (customer, _) = await ShippingMethodPageAsync(shop);
        var orderId = await CheckoutAsync(customer);

        Assert.Contains($"/Plugins/{SystemName}/Scripts/geis-addshipment.js", await admin.GetPageAsync($"/Admin/Order/AddShipment/{orderId}"));
        var panel = await admin.GetPageAsync($"/Admin/GeisShipment/_ShipmentConfigurationGeis?orderId={orderId}");
        // The panel opens with the weight linked at checkout, 36 kg, shown with a dot.
        Assert.Contains("id=\"GeisWeight\" name=\"GeisWeight\" value=\"36.0\"", panel);
        Assert.Contains("Kounicova 12, Brno, 602 00", panel);
        var form = new Dictionary<string, string>
        {
            ["OrderId"] = orderId.ToString(), ["GeisWeight"] = "42,5", ["GeisShippingPrice"] = "844", ["GeisCurrency"] = "CZK", ["GeisUseCashOnDelivery"] = "true",
            ["GeisCashOnDeliveryAmount"] = "50000", ["GeisSpecifyDimensions"] = "true", ["GeisLength"] = "1200", ["GeisWidth"] = "800", ["GeisHeight"] = "900", ["GeisNote"] = "Zvonit u brány"
        };
        var saved = await admin.PostFormAsync($"/Admin/Order/AddShipment/{orderId}", form, "/Admin/GeisShipment/SaveGeisShipmentData");
        Assert.Contains("\"success\":true", await saved.Content.ReadAsStringAsync());
        var reopened = await admin.GetPageAsync($"/Admin/GeisShipment/_ShipmentConfigurationGeis?orderId={orderId}");
        Assert.Contains("value=\"1200\"", reopened);
        // The saved amount, not the order total (57544).
        Assert.Contains("name=\"GeisCashOnDeliveryAmount\" value=\"50000\"", reopened);

        // Creating the shipment exports it with the saved package data, sets the order to
        // Processing and stores the 12-digit carrier number on the plugin row.
        var (shipmentId, details) = await AddShipmentAsync(admin, orderId);
        var number = TrackingNumber(details);
        Assert.Matches("^[0-9]{12}$", number);
        Assert.Contains($"<td id=\"tracking-url\">https://www.geis-group.cz/cs/sledovani-zasilky?p={number}</td>", details);
        Assert.Contains("The shipment was sent to Geis to proccess the request.", details);
        Assert.Contains("<td id=\"order-status\">Processing</td>", await admin.GetPageAsync($"/Admin/Order/Edit/{orderId}"));
        var row = Assert.Single(await GeisRowsAsync(shop));
        // The row stays PendingExport after the export and carries both the carrier number and the
        // shop's shipment id.
        Assert.Equal(("PendingExport", number, shipmentId), ((string)row.Status.ToString(), (string)row.CarrierShipmentId, (int?)row.ShipmentId));

        Assert.Contains($"/Admin/GeisShipment/PrintLabel?shipmentId={shipmentId}", details);
        var label = await admin.GetAsync($"/Admin/GeisShipment/PrintLabel?shipmentId={shipmentId}");
        Assert.Equal("application/pdf", label.Content.Headers.ContentType!.MediaType);
        Assert.Equal($"Geis-label-{shipmentId}.pdf", label.Content.Headers.ContentDisposition!.FileName);
        var pdf = Encoding.ASCII.GetString(await label.Content.ReadAsByteArrayAsync());
        Assert.StartsWith("%PDF", pdf);
        // PDF text strings sit in parentheses, so these checks match literal strings in the
        // label's content.
        Assert.Contains($"(GEIS  {number})", pdf);
        // The weight entered as 42,5 prints with a dot.
        Assert.Contains("(Weight: 42.5 kg   Ref: " + orderId + ")", pdf);
        Assert.Contains("(Cash on delivery: 50000 CZK)", pdf);
    }

    [Fact]
    public async Task Without_the_geis_login_the_label_is_the_packaging_slip_and_an_export_that_geis_refuses_leaves_no_tracking_number()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        // Geis serves no route to 21000 (the offline map still prices it), so the export is refused.
        var (customer, page) = await ShippingMethodPageAsync(shop, zip: "21000");
        // The offline map still places 21000 in a zone and prices it at 488, even though Geis has
        // no route there.
        Assert.Contains($"{UpTo50Kg} (488,00)", page);
        var orderId = await CheckoutAsync(customer);
        var (_, refused) = await AddShipmentAsync(admin, orderId);
        Assert.Contains("Geis: Error creating shipment - Geis G-Service: ROUTE No delivery route serves CZ 21000.", refused);
        // A refused export stores no tracking number, and the plugin row stays linked to the order
        // rather than pending export.
        Assert.Equal("", TrackingNumber(refused));
        Assert.Equal("LinkedToNopOrder", (string)Assert.Single(await GeisRowsAsync(shop)).Status.ToString());

        // The re-save leaves out the client code and password. The next export then reports
        // missing configuration but still creates the shipment.
        await admin.PostFormAsync("/Admin/Geis/Configure", new() { ["ShippingEnabled"] = "true", ["ApiUrl"] = OutsideServers.Address + "/geis/GService.svc", ["DefaultWeight"] = "1" });
        var (shipmentId, second) = await AddShipmentAsync(admin, orderId);
        Assert.Contains("Geis: Missing configuration, data was not sent to Geis API. Manual shipment processing required.", second);
        var slip = await admin.GetAsync($"/Admin/GeisShipment/PrintLabel?shipmentId={shipmentId}");
        // Without a Geis export, PrintLabel redirects to the shop's packaging slip for that
        // shipment.
        Assert.Equal($"/Admin/Order/PdfPackagingSlip", slip.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Equal($"packagingslip_{shipmentId}.pdf", slip.Content.Headers.ContentDisposition!.FileName);
    }

    [Fact]
    public async Task Deleting_the_shipment_cancels_it_at_geis_and_the_order_can_be_shipped_again()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var (customer, _) = await ShippingMethodPageAsync(shop);
        var orderId = await CheckoutAsync(customer);
        var (shipmentId, details) = await AddShipmentAsync(admin, orderId);
        var number = TrackingNumber(details);

        // Deleting the shipment cancels it at Geis and returns the order to Pending.
        var deleted = await (await admin.PostFormAsync($"/Admin/Order/ShipmentDetails/{shipmentId}", new() { ["id"] = shipmentId.ToString() }, "/Admin/Order/DeleteShipment"))
            .Content.ReadAsStringAsync();
        Assert.Contains("Geis zásilka byla úspěšně zrušena", deleted);
        Assert.Contains("<td id=\"order-status\">Pending</td>", deleted);
        var row = Assert.Single(await GeisRowsAsync(shop));
        // Cancelling clears the carrier number and the shipment link and puts the row back to
        // LinkedToNopOrder, which lets the order be shipped again.
        Assert.Equal(("LinkedToNopOrder", null, null), ((string)row.Status.ToString(), (string?)row.CarrierShipmentId, (int?)row.ShipmentId));

        var (_, again) = await AddShipmentAsync(admin, orderId);
        Assert.Matches("^[0-9]{12}$", TrackingNumber(again));
        // The second export must get a new carrier number, not reuse the cancelled one.
        Assert.NotEqual(number, TrackingNumber(again));
    }

    [Fact]
    public async Task The_status_sync_task_records_each_new_geis_status_and_completes_the_order_on_delivery()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        var (customer, _) = await ShippingMethodPageAsync(shop);
        var orderId = await CheckoutAsync(customer);
        var (shipmentId, shipmentPage) = await AddShipmentAsync(admin, orderId);
        // Taken after the export and before the first sync, so it separates the export's event
        // from the sync's events.
        var synced = DateTime.UtcNow;

        // The first run picks up the initial Geis status but leaves the order in Processing.
        Assert.Contains("Geis - shipment status sync: done", await RunStatusSyncAsync(shop, admin));
        Assert.Contains("Data zásilky přijata", await admin.GetPageAsync($"/Admin/Order/ShipmentDetails/{shipmentId}"));
        Assert.Contains("<td id=\"order-status\">Processing</td>", await admin.GetPageAsync($"/Admin/Order/Edit/{orderId}"));

        // The carrier delivers the parcel.
        using var carrier = new HttpClient();
        // Sets the parcel's status with code 30 on the outside Geis server; the next sync reads it
        // as delivered.
        Assert.Equal(HttpStatusCode.OK, (await carrier.PostAsync($"{OutsideServers.Address}/geis/shipments/{TrackingNumber(shipmentPage)}/status?code=30", null)).StatusCode);
        await RunStatusSyncAsync(shop, admin);
        var details = await admin.GetPageAsync($"/Admin/Order/ShipmentDetails/{shipmentId}");
        Assert.Contains("Doručeno, převzato příjemcem", details);
        // The shipment's Delivered date must be filled in, not left blank.
        Assert.DoesNotContain("<th>Delivered</th><td></td>", details);
        var order = await admin.GetPageAsync($"/Admin/Order/Edit/{orderId}");
        Assert.Contains("<td id=\"order-status\">Complete</td>", order);
        Assert.Contains("<td id=\"shipping-status\">Delivered</td>", order);
        Assert.Equal("Delivered", (string)Assert.Single(await GeisRowsAsync(shop)).Status.ToString());

        // A third run sees no new status, so the event count stays at 3: the export's event and
        // one from each of the first two syncs.
        await RunStatusSyncAsync(shop, admin);
        var events = (await GeisRowsAsync(shop, "GeisShipmentEvent")).OrderBy(e => (int)e.Id).ToList();
        Assert.Equal(3, events.Count);
        // The sync's events carry the time of their run, so the tracking lists them after the export's event.
        Assert.All(events.Skip(1), e => Assert.InRange((DateTime)e.CreatedOnUtc, synced, DateTime.UtcNow));
        // The shipment page's tracking table must list the event descriptions in id order.
        Assert.Equal(events.Select(e => (string)e.EventDesc), Regex.Matches(await admin.GetPageAsync($"/Admin/Order/ShipmentDetails/{shipmentId}"),
            "<tr><td>[^<]*</td><td>([^<]*)</td>").Select(m => m.Groups[1].Value));
    }
}
