/*
 * A single test signs a customer in and checks /customer/info. The account panel must come before
 * the page heading and the order history after it, and the history must list the customer's seeded
 * orders as links. The admin then signs in on the same shop and must see the empty-history message
 * instead.
 */
namespace Fendalia.Tests;

/// <summary>
/// 040: the customer info page shows the account panel and the customer's own orders.
/// </summary>
public class SimpleUserAccountTests
{
    [Fact]
    public async Task A_signed_in_customer_sees_the_account_panel_at_the_top_and_the_own_orders_after_the_main_column()
    {
        await using var shop = new Shop();
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        var page = await customer.GetPageAsync("/customer/info");

        var panel = page.IndexOf("simple-user-account customer-info", StringComparison.Ordinal);
        var heading = page.IndexOf("<h1>Customer info</h1>", StringComparison.Ordinal);
        var orders = page.IndexOf("simple-user-account order-history", StringComparison.Ordinal);
        // IndexOf returns -1 for missing text, so panel >= 0 together with the strict ordering
        // also proves that all three markers are present.
        Assert.True(panel >= 0 && panel < heading && heading < orders);
        Assert.Contains("Jméno: Jan Novák", page);
        Assert.Contains("E-mail: jan.novak@example.cz", page);
        Assert.Contains("<a href=\"/orderdetails/1\">Objednávka č. 1</a>", page);
        Assert.Contains("<a href=\"/orderdetails/2\">Objednávka č. 2</a>", page);
        Assert.Contains("Order #1", await customer.GetPageAsync("/orderdetails/1"));

        // A separate Browser has its own cookies, so the admin's view shares nothing with the
        // customer's session.
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var adminPage = await admin.GetPageAsync("/customer/info");
        Assert.Contains("Zatím nemáte žádné objednávky.", adminPage);
        Assert.DoesNotContain("/orderdetails/1", adminPage);
    }
}
