using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Payments;

namespace Fendalia.Tests;

/// <summary>
/// 034: sales representatives see their customers, sign in as one of them and back; orders placed
/// while switched carry the representative's id; representatives and their customers come from
/// the hub query that 035's customer sync sends.
/// </summary>
public class CustomerOzTests
{
    /// <summary>
    /// Customer 3 signs in with these; RepresentativeAsync makes him a representative.
    /// </summary>
    private const string RepEmail = "petr.dvorak@fendalia.local";
    private const string RepPassword = "dvorak123";
    /// <summary>
    /// One message serves both an unmapped and an unknown customer, so the answer does not tell the
    /// two apart.
    /// </summary>
    private const string NotAssigned = "Vybraný zákazník nebyl nalezen nebo vám není přiřazen.";

    /// <summary>
    /// Sends the hub query as 035's customer sync does (through 002's hub, in a scope of the shop)
    /// and returns its answer.
    /// </summary>
    private static async Task<string> SyncAsync(Shop shop, string items)
    {
        // Set inside the scope callback below.
        string answer = null!;
        await shop.WithServicesAsync(async services =>
        {
            // The hub type is found by name among the loaded assemblies. First throws when no
            // assembly defines it.
            var hub = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("Fendalia.Nop.Utils.SynchronizationHandlerRegistry.HubSynchronizationRegistry")).First(t => t != null)!;
            // The method is static, so there is no target. The arguments are the query name, 0,
            // the payload with the items under Items, and this scope's services. Its result must
            // be a Task<string>.
            answer = await (Task<string>)hub.GetMethod("DispatchQueryAsync")!
                .Invoke(null, ["Fendalia.CustomerOZ.SyncResolvedMappings", 0, $"{{\"Items\":{items}}}", services])!;
        });
        return answer;
    }

    /// <summary>
    /// The exact JSON the query answers on success.
    /// </summary>
    private const string Ok = "{\"Success\":true,\"ErrorMessage\":null,\"Provider\":\"CustomerOZ\"}";

    /// <summary>
    /// The representatives' customer ids and the mappings ("rep>customer") as stored.
    /// </summary>
    private static async Task<(string Representatives, string Mappings)> StoredAsync(Shop shop)
    {
        // Reads every row of the named plugin entity through an IRepository<T> built at run time.
        // The cast to IQueryable<object> works because IQueryable<T> is covariant for reference
        // types. dynamic lets the caller read CustomerId by name.
        List<dynamic> Rows(IServiceProvider services, string entity)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType($"Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain.{entity}")).First(t => t != null)!;
            var repository = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(type));
            return ((IQueryable<object>)repository.GetType().GetProperty("Table")!.GetValue(repository)!).ToList<dynamic>();
        }
        var stored = (string.Empty, string.Empty);
        await shop.WithServicesAsync(services =>
        {
            // Both lists are sorted, so the comparison does not depend on storage order. For
            // example, rep 3 with customers 4 and 2 gives ("3", "3>2,3>4").
            stored = (string.Join(",", Rows(services, "SalesRepresentative").Select(r => (int)r.CustomerId).Order()),
                string.Join(",", Rows(services, "SalesRepresentativeCustomerMapping").Select(m => $"{m.CustomerId}>{m.TargetCustomerId}").Order()));
            return Task.CompletedTask;
        });
        return stored;
    }

    /// <summary>
    /// Makes Petr Dvořák (3) the representative of the company customer (4) and of Jan Novák (2)
    /// and signs him in.
    /// </summary>
    private static async Task<Browser> RepresentativeAsync(Shop shop)
    {
        // Customer 3 becomes the representative of customers 4 and 2.
        Assert.Equal(Ok, await SyncAsync(shop, "[{\"CustomerId\":3,\"TargetCustomerId\":4},{\"CustomerId\":3,\"TargetCustomerId\":2}]"));
        return await shop.SignInAsync(RepEmail, RepPassword);
    }

    private static async Task<string> SwitchAsync(Browser browser, int customerId, bool success = true)
    {
        // The action answers JSON. message is read only when the switch is refused.
        var answer = await browser.PostJsonAsync("/CustomerOZ/SwitchCustomer", new { customerId });
        Assert.Equal(success, answer.GetProperty("success").GetBoolean());
        return success ? string.Empty : answer.GetProperty("message").GetString()!;
    }

    /// <summary>
    /// Checks out the signed-in customer's cart (the backpack) to Jan Novák's address with bank
    /// transfer and returns the placed order's custom values.
    /// </summary>
    private static async Task<Dictionary<string, object>> OrderValuesAsync(Shop shop, Browser browser)
    {
        await browser.AddToCartAsync("/horsky-batoh-30-l", 1, 1);
        // Address 1 serves as both the billing and the shipping address.
        await browser.PostFormAsync("/checkout/billingaddress", new() { ["addressId"] = "1" }, "/checkout/selectbillingaddress");
        await browser.PostFormAsync("/checkout/shippingaddress", new() { ["addressId"] = "1" }, "/checkout/selectshippingaddress");
        // The shipping step is skipped: the option is saved straight on customer 2 for store 1.
        // This helper therefore fits only a browser acting as customer 2, whether signed in as him
        // or switched to him.
        await shop.WithServicesAsync(async services => await services.GetRequiredService<IGenericAttributeService>().SaveAttributeAsync(
            await services.GetRequiredService<ICustomerService>().GetCustomerByIdAsync(2), NopCustomerDefaults.SelectedShippingOptionAttribute,
            new ShippingOption { Name = "Osobní odběr", Rate = 99, ShippingRateComputationMethodSystemName = "Shipping.Pickup" }, 1));
        var completed = await QRPaymentTests.ConfirmAsync(browser, "Fendalia.Plugin.Payments.QRPayment");
        // The completed page's last path segment is the order id.
        var order = await QRPaymentTests.OrderAsync(shop, int.Parse(completed.RequestMessage!.RequestUri!.AbsolutePath.Split('/').Last()));
        Dictionary<string, object> values = null!;
        await shop.WithServicesAsync(services =>
        {
            values = services.GetRequiredService<IPaymentService>().DeserializeCustomValues(order);
            return Task.CompletedTask;
        });
        return values;
    }

    [Fact]
    public async Task A_representative_has_the_header_link_to_the_list_of_their_customers_anyone_else_is_denied()
    {
        await using var shop = new Shop();
        var rep = await RepresentativeAsync(shop);
        Assert.Contains("<a class=\"customer-oz\" href=\"/CustomerOZ\">Moji zákazníci</a>", await rep.GetPageAsync("/"));
        var list = await rep.GetPageAsync("/CustomerOZ/Index");
        Assert.Contains("<option value=\"2\"> (jan.novak@example.cz)</option>", list);
        Assert.Contains("<option value=\"4\">Horské potřeby s.r.o. (nakup@horske-potreby.cz)</option>", list);

        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        Assert.DoesNotContain("customer-oz", await customer.GetPageAsync("/"));
        // A signed-in non-representative and an anonymous visitor are both sent to the
        // access-denied page.
        foreach (var visitor in new[] { customer, shop.Browse() })
        {
            var denied = await visitor.GetAsync("/CustomerOZ/Index");
            Assert.Equal("/Common/AccessDenied", denied.RequestMessage!.RequestUri!.AbsolutePath);
        }
    }

    [Fact]
    public async Task SwitchCustomer_signs_the_representative_in_as_the_customer_and_the_header_offers_the_return()
    {
        await using var shop = new Shop();
        var rep = await RepresentativeAsync(shop);
        await SwitchAsync(rep, 4);
        var home = await rep.GetPageAsync("/");
        Assert.Contains("<a href=\"/customer/info\">nakup@horske-potreby.cz</a>", home);
        Assert.Contains("<a class=\"return-to-oz\" href=\"/CustomerOZ/SwitchBack\">Zpět na můj účet (Horské potřeby s.r.o.)</a>", home);
        // While switched, the list link gives way to the return link.
        Assert.DoesNotContain("customer-oz", home);
    }

    [Fact]
    public async Task SwitchBack_signs_the_representative_back_in_and_shows_their_list()
    {
        await using var shop = new Shop();
        var rep = await RepresentativeAsync(shop);
        await SwitchAsync(rep, 4);
        var back = await rep.GetAsync("/CustomerOZ/SwitchBack");
        Assert.Equal("/CustomerOz", back.RequestMessage!.RequestUri!.AbsolutePath);
        var list = await back.Content.ReadAsStringAsync();
        Assert.Contains("<a href=\"/customer/info\">petr.dvorak@fendalia.local</a>", list);
        Assert.Contains("<option value=\"4\">", list);
        Assert.DoesNotContain("return-to-oz", list);
    }

    [Fact]
    public async Task SwitchCustomer_refuses_an_unmapped_an_unknown_customer_and_the_representative_himself()
    {
        await using var shop = new Shop();
        var rep = await RepresentativeAsync(shop);
        Assert.Equal(NotAssigned, await SwitchAsync(rep, 1, false));
        Assert.Equal(NotAssigned, await SwitchAsync(rep, 999, false));
        // Switching to oneself is refused with a message of its own.
        Assert.Equal("Jako tento zákazník už jste přihlášeni.", await SwitchAsync(rep, 3, false));
        // A refused switch leaves the representative signed in as himself.
        Assert.Contains("<a href=\"/customer/info\">petr.dvorak@fendalia.local</a>", await rep.GetPageAsync("/"));

        // Jan Novák is no representative, so none of the customers is his.
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        Assert.Equal(NotAssigned, await SwitchAsync(customer, 4, false));
    }

    [Fact]
    public async Task SwitchCustomer_refuses_a_mapped_customer_who_is_not_registered_or_lacks_a_user_name()
    {
        await using var shop = new Shop();
        int unregistered = 0, noUserName = 0;
        await shop.WithServicesAsync(async services =>
        {
            var customers = services.GetRequiredService<IRepository<Customer>>();
            // The first customer has a user name but no role, and the second has role 2 but no
            // user name. Each one fails one of the two checks below.
            var guest = new Customer { CustomerGuid = Guid.NewGuid(), Username = "host", Email = "host@example.cz", Active = true };
            var anonymous = new Customer { CustomerGuid = Guid.NewGuid(), Email = "bez-jmena@example.cz", Active = true };
            await customers.InsertAsync(guest);
            await customers.InsertAsync(anonymous);
            await services.GetRequiredService<ICustomerService>().AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping { CustomerId = anonymous.Id, CustomerRoleId = 2 });
            (unregistered, noUserName) = (guest.Id, anonymous.Id);
        });
        // The new customers' ids exist only after insert, so the mappings are synced here.
        Assert.Equal(Ok, await SyncAsync(shop, $"[{{\"CustomerId\":3,\"TargetCustomerId\":{unregistered}}},{{\"CustomerId\":3,\"TargetCustomerId\":{noUserName}}}]"));
        var rep = await shop.SignInAsync(RepEmail, RepPassword);
        Assert.Equal("Zákazník není registrovaný.", await SwitchAsync(rep, unregistered, false));
        Assert.Equal("Zákazník nemá uživatelské jméno nebo e-mail.", await SwitchAsync(rep, noUserName, false));
    }

    [Fact]
    public async Task While_switched_the_representative_reaches_his_other_customers_and_returns_to_himself()
    {
        await using var shop = new Shop();
        var rep = await RepresentativeAsync(shop);
        await SwitchAsync(rep, 4);
        // Switched to 4, the representative can still reach 2. His own mappings apply, not the
        // current customer's.
        await SwitchAsync(rep, 2);
        Assert.Contains("<a href=\"/customer/info\">jan.novak@example.cz</a>", await rep.GetPageAsync("/"));
        // Customer 1 stays refused even while switched.
        Assert.Equal(NotAssigned, await SwitchAsync(rep, 1, false));
        var back = await rep.GetAsync("/CustomerOZ/SwitchBack");
        // SwitchBack leads to the representative, not to the first customer switched to.
        Assert.Contains("<a href=\"/customer/info\">petr.dvorak@fendalia.local</a>", await back.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SwitchBack_without_a_switch_goes_home_and_keeps_the_sign_in()
    {
        await using var shop = new Shop();
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        var back = await customer.GetAsync("/CustomerOZ/SwitchBack");
        // With no switch recorded, SwitchBack goes home and the user stays signed in.
        Assert.Equal("/", back.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("<a href=\"/customer/info\">jan.novak@example.cz</a>", await back.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task After_a_switched_representative_signs_out_the_next_user_of_the_browser_cannot_switch_back_into_him()
    {
        await using var shop = new Shop();
        var browser = await RepresentativeAsync(shop);
        await SwitchAsync(browser, 4);
        // Signing out drops the switch. The admin who signs in next with the same cookies is not
        // sent back into the representative.
        await browser.GetAsync("/logout");
        await browser.PostFormAsync("/login", new() { ["Email"] = Shop.AdminEmail, ["Password"] = Shop.AdminPassword });
        var back = await browser.GetAsync("/CustomerOZ/SwitchBack");
        Assert.Equal("/", back.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains($"<a href=\"/customer/info\">{Shop.AdminEmail}</a>", await back.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task An_order_placed_while_switched_carries_the_representatives_id()
    {
        await using var shop = new Shop();
        var rep = await RepresentativeAsync(shop);
        await SwitchAsync(rep, 2);
        // The representative's id is stored as a string under OzCustomerID.
        Assert.Equal("3", (await OrderValuesAsync(shop, rep))["OzCustomerID"]);
    }

    [Fact]
    public async Task An_order_placed_without_a_switch_carries_no_representative()
    {
        await using var shop = new Shop();
        // Customer 2 has a representative but orders himself, so no custom value is added.
        await SyncAsync(shop, "[{\"CustomerId\":3,\"TargetCustomerId\":2}]");
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        Assert.Empty(await OrderValuesAsync(shop, customer));
    }

    [Fact]
    public async Task Without_a_configured_session_key_no_switch_is_made()
    {
        await using var shop = new Shop();
        await shop.WithServicesAsync(async services =>
        {
            var settings = services.GetRequiredService<IRepository<Setting>>();
            // The key is emptied directly in the settings table.
            var key = settings.Table.Single(s => s.Name == "CustomerOzSettings.OzCustomerIdKey");
            key.Value = string.Empty;
            await settings.UpdateAsync(key);
        });
        var rep = await RepresentativeAsync(shop);
        Assert.Equal("Klíč relace obchodního zástupce není nastaven.", await SwitchAsync(rep, 4, false));
        // The refused switch leaves the representative as himself.
        Assert.Contains("<a href=\"/customer/info\">petr.dvorak@fendalia.local</a>", await rep.GetPageAsync("/"));
    }

    [Fact]
    public async Task The_hub_query_replaces_the_representatives_and_their_customers_and_answers_its_json()
    {
        await using var shop = new Shop();
        Assert.Equal(Ok, await SyncAsync(shop, "[{\"CustomerId\":3,\"TargetCustomerId\":4},{\"CustomerId\":3,\"TargetCustomerId\":2}]"));
        Assert.Equal(("3", "3>2,3>4"), await StoredAsync(shop));

        // Pairs without an id on either side are dropped and a repeated pair is kept once.
        Assert.Equal(Ok, await SyncAsync(shop,
            "[{\"CustomerId\":2,\"TargetCustomerId\":4},{\"CustomerId\":2,\"TargetCustomerId\":4},{\"CustomerId\":0,\"TargetCustomerId\":4},{\"CustomerId\":3,\"TargetCustomerId\":0}]"));
        // The query replaces everything: 3 is no longer a representative, so his list is denied.
        Assert.Equal(("2", "2>4"), await StoredAsync(shop));
        var former = await shop.SignInAsync(RepEmail, RepPassword);
        Assert.Equal("/Common/AccessDenied", (await former.GetAsync("/CustomerOZ/Index")).RequestMessage!.RequestUri!.AbsolutePath);
    }

    [Fact]
    public async Task A_payload_without_items_is_answered_as_invalid_and_changes_nothing()
    {
        await using var shop = new Shop();
        Assert.Equal(Ok, await SyncAsync(shop, "[{\"CustomerId\":3,\"TargetCustomerId\":4}]"));
        Assert.Equal("{\"Success\":false,\"ErrorMessage\":\"Invalid resolved mappings sync request payload.\",\"Provider\":\"CustomerOZ\"}",
            await SyncAsync(shop, "null"));
        Assert.Equal(("3", "3>4"), await StoredAsync(shop));
    }
}
