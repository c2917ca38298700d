/*
 * Tests the bank-transfer payment plugin across checkout, the completed page, order details, the
 * order e-mail and the admin. Most tests share one path: ConfigureAsync saves Settings or a
 * changed copy of it, ToPaymentMethodAsync brings the customer to the payment step, and
 * ConfirmAsync places the order. OrderAsync then reads the stored order through DI, or the test
 * reads the customer's pages directly. With the default settings the total is 1890 for the
 * backpack, plus 99 for shipping, plus the 25.50 fee, which gives the 2014.50 expected in amounts
 * and QR URLs.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Messages;
using Nop.Services.Orders;

namespace Fendalia.Tests;

/// <summary>
/// 025: payment by bank transfer: the method at checkout, the payment details with the QR code
/// after checkout, on the order details page and in the order e-mail; its admin page and menu.
/// </summary>
public class QRPaymentTests
{
    private const string SystemName = "Fendalia.Plugin.Payments.QRPayment";
    private const string Configure = "/Admin/QRPayment/Configure";
    /// <summary>
    /// The QR image URL as it appears in HTML, with ampersands encoded. Tests append the variable
    /// symbol, the message and the size to it.
    /// </summary>
    private const string QrImage = "https://api.paylibo.com/paylibo/generator/czech/image?accountNumber=123456789&amp;bankCode=0800&amp;amount=2014.50&amp;currency=CZK";

    /// <summary>
    /// The customer puts the backpack (1 890) in the cart, takes the address book's first address
    /// for billing and shipping and a shipping option of 99 (saved as the shipping step saves it);
    /// returns the customer at the payment-method step.
    /// </summary>
    internal static async Task<Browser> ToPaymentMethodAsync(Shop shop)
    {
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);
        await customer.AddToCartAsync("/horsky-batoh-30-l", 1, 1);
        await customer.PostFormAsync("/checkout/billingaddress", new() { ["addressId"] = "1" }, "/checkout/selectbillingaddress");
        await customer.PostFormAsync("/checkout/shippingaddress", new() { ["addressId"] = "1" }, "/checkout/selectshippingaddress");
        // Stores the shipping option for customer 2 in store 1 directly, instead of posting the
        // shipping step.
        await shop.WithServicesAsync(async services => await services.GetRequiredService<IGenericAttributeService>().SaveAttributeAsync(
            await services.GetRequiredService<ICustomerService>().GetCustomerByIdAsync(2), NopCustomerDefaults.SelectedShippingOptionAttribute,
            new ShippingOption { Name = "Osobní odběr", Rate = 99, ShippingRateComputationMethodSystemName = "Shipping.Pickup" }, 1));
        return customer;
    }

    /// <summary>
    /// Chooses the payment method and confirms the order; returns the confirm step's answer.
    /// </summary>
    internal static async Task<HttpResponseMessage> ConfirmAsync(Browser customer, string paymentMethod)
    {
        await customer.PostFormAsync("/checkout/paymentmethod", new() { ["paymentmethod"] = paymentMethod });
        // Posts an empty form to confirm. The returned response follows redirects, which is where
        // the order id is read from.
        return await customer.PostFormAsync("/checkout/confirm", new());
    }

    /// <summary>
    /// The customer shops in EUR (0.04 to the CZK).
    /// </summary>
    internal static Task InEurAsync(Shop shop) => shop.WithServicesAsync(async services =>
    {
        var customers = services.GetRequiredService<IRepository<Customer>>();
        var customer = await customers.GetByIdAsync(2);
        // Currency 2 is the one the summary describes as EUR at 0.04 to the CZK; it is changed in
        // the database before checkout.
        customer.CurrencyId = 2;
        await customers.UpdateAsync(customer);
    });

    internal static async Task<Order> OrderAsync(Shop shop, int id)
    {
        // Assigned inside the WithServicesAsync callback, since the services exist only within it.
        Order order = null!;
        await shop.WithServicesAsync(async services => order = await services.GetRequiredService<IOrderService>().GetOrderByIdAsync(id));
        return order;
    }

    /// <summary>
    /// Returns a new dictionary on each call, so tests can change entries without affecting one
    /// another.
    /// </summary>
    private static Dictionary<string, string> Settings() => new()
    {
        ["PaymentMethodEnabled"] = "true", ["ShowInstructionsAfterOrder"] = "true", ["ShowInstructionsInOrderDetail"] = "true",
        ["UseQR"] = "true", ["ShowQRAfterOrder"] = "true", ["ShowQRInOrderDetail"] = "true", ["UseFallbackWidgetZone"] = "false",
        ["QRSize"] = "200", ["QRMessage"] = "Platba za objednávku", ["MethodName"] = "Převodem", ["ShortDescription"] = "Převodem na účet",
        ["MethodDescription"] = "Údaje k platbě dostanete po objednávce.", ["CheckoutInfo"] = "<b>Děkujeme</b>, zaplaťte prosím:",
        ["AdditionalInfo"] = "Objednávka čeká na platbu:", ["SkipInfo"] = "true", ["BankAccountNumber"] = "123456789", ["BankCode"] = "0800",
        ["ReceiverName"] = "Fendalia s.r.o.", ["AllowFee"] = "true", ["Fee"] = "25.50"
    };

    private static async Task<Browser> ConfigureAsync(Shop shop, Dictionary<string, string>? settings = null)
    {
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync(Configure, settings ?? Settings());
        Assert.Contains("Nastavení pluginu bylo uloženo.", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    /// <summary>
    /// Configures the method, checks out with it and returns the customer and the order id.
    /// </summary>
    private static async Task<(Browser Customer, int OrderId)> QrOrderAsync(Shop shop, Dictionary<string, string>? settings = null)
    {
        await ConfigureAsync(shop, settings);
        var customer = await ToPaymentMethodAsync(shop);
        var completed = await ConfirmAsync(customer, SystemName);
        // The final request after redirects is /checkout/completed/{id}, so its last path segment
        // is the new order's id.
        return (customer, int.Parse(completed.RequestMessage!.RequestUri!.AbsolutePath.Split('/').Last()));
    }

    [Fact]
    public async Task The_method_is_offered_at_checkout_with_its_description_and_its_fee_goes_into_the_order()
    {
        await using var shop = new Shop();
        var settings = Settings();
        // With SkipInfo false, posting the payment method shows an information step carrying
        // MethodDescription, which is checked below.
        settings["SkipInfo"] = "false";
        await ConfigureAsync(shop, settings);
        var customer = await ToPaymentMethodAsync(shop);
        var page = await customer.GetPageAsync("/checkout/paymentmethod");
        // The option shows the method's label and the fee in Czech format, 25,50, followed by
        // ShortDescription.
        Assert.Matches($"value=\"{SystemName}\" />\\s*<label[^>]*>Bank transfer \\(QR payment\\)</label>\\s*<span class=\"fee\">25,50</span>\\s*" +
                       "<div class=\"method-description\">Převodem na účet</div>", page);
        var info = await customer.PostFormAsync("/checkout/paymentmethod", new() { ["paymentmethod"] = SystemName });
        Assert.Contains("<div class=\"qr-payment-method-info\">Údaje k platbě dostanete po objednávce.</div>", await info.Content.ReadAsStringAsync());

        var completed = await customer.PostFormAsync("/checkout/confirm", new());
        var order = await OrderAsync(shop, int.Parse(completed.RequestMessage!.RequestUri!.AbsolutePath.Split('/').Last()));
        // The fee 25.50 is stored as the method's additional fee and added to 1890 + 99, which
        // makes 2014.50.
        Assert.Equal((SystemName, 25.50m, 1890 + 99 + 25.50m), (order.PaymentMethodSystemName, order.PaymentMethodAdditionalFeeInclTax, order.OrderTotal));
    }

    [Fact]
    public async Task No_fee_is_charged_unless_the_fee_is_allowed()
    {
        await using var shop = new Shop();
        var settings = Settings();
        settings["AllowFee"] = "false";
        var order = await OrderAsync(shop, (await QrOrderAsync(shop, settings)).OrderId);
        // With AllowFee false the fee field is ignored: the fee is 0 and the total is 1890 + 99 =
        // 1989.
        Assert.Equal((0m, 1989m), (order.PaymentMethodAdditionalFeeInclTax, order.OrderTotal));
    }

    [Fact]
    public async Task The_completed_page_shows_the_account_amount_variable_symbol_and_qr_code()
    {
        await using var shop = new Shop();
        var (customer, orderId) = await QrOrderAsync(shop);
        var page = await customer.GetPageAsync($"/checkout/completed/{orderId}");
        Assert.Contains("<div class=\"qr-payment-info\"><b>Děkujeme</b>, zaplaťte prosím:</div>", page);
        Assert.Contains("<dd class=\"account\">123456789/0800</dd>", page);
        // The amount is written with a decimal point and the currency code, unlike the Czech 25,50
        // at checkout.
        Assert.Contains("<dd class=\"amount\">2014.50 CZK</dd>", page);
        Assert.Contains($"<dd class=\"vs\">{orderId}</dd>", page);
        // The message Platba za objednávku is percent-encoded as UTF-8 in the URL, and size comes
        // from QRSize.
        Assert.Contains($"<img class=\"qr-payment-code\" src=\"{QrImage}&amp;vs={orderId}&amp;message=Platba%20za%20objedn%C3%A1vku&amp;size=200\"", page);
    }

    [Fact]
    public async Task The_order_details_page_shows_the_block_by_the_billing_address_or_at_the_page_bottom_as_set()
    {
        await using var shop = new Shop();
        var (customer, orderId) = await QrOrderAsync(shop);
        var page = await customer.GetPageAsync($"/orderdetails/{orderId}");
        // By default the block sits inside billing-info and opens with AdditionalInfo.
        Assert.Matches("<div class=\"billing-info\">\\s*<div class=\"qr-payment order-detail\">\\s*<div class=\"qr-payment-info\">Objednávka čeká na platbu:</div>", page);
        Assert.Contains($"<dd class=\"vs\">{orderId}</dd>", page);
        Assert.Contains($"src=\"{QrImage}&amp;vs={orderId}&amp;", page);

        var settings = Settings();
        settings["UseFallbackWidgetZone"] = "true";
        // The fallback zone moves the block below the shipments list, and with ShowQRInOrderDetail
        // off the image is dropped.
        settings["ShowQRInOrderDetail"] = "false";
        await ConfigureAsync(shop, settings);
        page = await customer.GetPageAsync($"/orderdetails/{orderId}");
        Assert.Matches("<ul class=\"shipments\">\\s*</ul>\\s*<div class=\"qr-payment order-detail\">", page);
        // The block must appear exactly once, so it is not rendered in both zones.
        Assert.Single(Regex.Matches(page, "qr-payment order-detail"));
        Assert.DoesNotContain("qr-payment-code", page);
    }

    [Fact]
    public async Task The_payment_block_is_left_out_for_orders_paid_otherwise_or_already_paid()
    {
        await using var shop = new Shop();
        var (customer, orderId) = await QrOrderAsync(shop);
        // Seed order 1 of the same customer is paid cash on delivery.
        Assert.DoesNotContain("qr-payment", await customer.GetPageAsync("/orderdetails/1"));

        // Marks the transfer order paid through the order processing service; both pages must then
        // omit the block.
        await shop.WithServicesAsync(async services => await services.GetRequiredService<IOrderProcessingService>()
            .MarkOrderAsPaidAsync(await services.GetRequiredService<IOrderService>().GetOrderByIdAsync(orderId)));
        Assert.DoesNotContain("qr-payment", await customer.GetPageAsync($"/orderdetails/{orderId}"));
        Assert.DoesNotContain("qr-payment", await customer.GetPageAsync($"/checkout/completed/{orderId}"));
    }

    [Fact]
    public async Task The_variable_symbol_is_the_custom_order_number_after_checkout_and_on_the_order_page()
    {
        await using var shop = new Shop();
        var (customer, orderId) = await QrOrderAsync(shop);
        await shop.WithServicesAsync(async services =>
        {
            var orders = services.GetRequiredService<IRepository<Order>>();
            var order = await orders.GetByIdAsync(orderId);
            // The custom number is written straight into the order row after checkout, and both
            // pages must use it as the variable symbol instead of the id.
            order.CustomOrderNumber = "2026-0042";
            await orders.UpdateAsync(order);
        });

        Assert.Contains("<dd class=\"vs\">2026-0042</dd>", await customer.GetPageAsync($"/checkout/completed/{orderId}"));
        Assert.Contains("<dd class=\"vs\">2026-0042</dd>", await customer.GetPageAsync($"/orderdetails/{orderId}"));
    }

    [Fact]
    public async Task A_customer_shopping_in_EUR_is_asked_for_the_converted_total_in_EUR_after_checkout_and_on_the_order_page()
    {
        await using var shop = new Shop();
        await InEurAsync(shop);
        // The customer's currency is switched before checkout, so the order records EUR and
        // 2014.50 CZK is shown converted to 80.58.
        var (customer, orderId) = await QrOrderAsync(shop);
        // 2 014.50 CZK at 0.04
        Assert.Contains("<dd class=\"amount\">80.58 EUR</dd>", await customer.GetPageAsync($"/checkout/completed/{orderId}"));
        Assert.Contains("<dd class=\"amount\">80.58 EUR</dd>", await customer.GetPageAsync($"/orderdetails/{orderId}"));
    }

    [Fact]
    public async Task The_order_email_carries_the_account_bank_code_and_qr_code_url()
    {
        await using var shop = new Shop();
        var (_, orderId) = await QrOrderAsync(shop);
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var queue = await admin.GetPageAsync("/Admin/QueuedEmail/List");
        Assert.Contains($"<td class=\"subject\">Objednávka č. {orderId} přijata</td>", queue);
        Assert.Contains("<p>Platební údaje: účet 123456789/0800</p>", queue);
        // In the e-mail body the URL keeps plain ampersands, and its message is Objednávka č.
        // followed by the order id, encoded as UTF-8.
        Assert.Contains("<img src=\"https://api.paylibo.com/paylibo/generator/czech/image?accountNumber=123456789&bankCode=0800&amount=2014.50" +
                        $"&currency=CZK&vs={orderId}&message=Objedn%C3%A1vka%20%C4%8D.%20{orderId}&size=200\" alt=\"QR platba\" />", queue);
    }

    [Fact]
    public async Task The_tokens_are_offered_among_the_order_tokens_and_filled_only_for_orders_paid_by_transfer()
    {
        await using var shop = new Shop();
        await ConfigureAsync(shop);
        await shop.WithServicesAsync(async services =>
        {
            var allowed = await services.GetRequiredService<IMessageTokenProvider>().GetListOfAllowedTokensAsync(new[] { "Order tokens" });
            Assert.Contains("%Fendalia.QRCodeImageUrl%", allowed);
            Assert.Contains("%Fendalia.BankAccountNumber%", allowed);
            Assert.Contains("%Fendalia.BankCode%", allowed);

            // Seed order 1 is paid cash on delivery.
            var order = await services.GetRequiredService<IOrderService>().GetOrderByIdAsync(1);
            // Order 1 was not paid by transfer, so sending its notification leaves the plugin's
            // tokens unreplaced in the single queued e-mail.
            await services.GetRequiredService<IWorkflowMessageService>().SendOrderPlacedCustomerNotificationAsync(order, 1);
            var email = Assert.Single(services.GetRequiredService<IRepository<QueuedEmail>>().Table);
            Assert.Contains("účet %Fendalia.BankAccountNumber%/%Fendalia.BankCode%", email.Body);
        });
    }

    [Fact]
    public async Task Configure_saves_the_settings_and_the_texts_of_each_language()
    {
        await using var shop = new Shop();
        var settings = Settings();
        // Locales entries pair an index with a LanguageId: 1 is shown under the Čeština legend and
        // 2 under English.
        settings["Locales[0].LanguageId"] = "1";
        settings["Locales[0].ShortDescription"] = "Převodem na účet";
        settings["Locales[0].CheckoutInfo"] = "Zaplaťte prosím převodem.";
        settings["Locales[1].LanguageId"] = "2";
        settings["Locales[1].ShortDescription"] = "By bank transfer";
        settings["Locales[1].CheckoutInfo"] = "Please pay by bank transfer.";
        var admin = await ConfigureAsync(shop, settings);

        var page = await admin.GetPageAsync(Configure);
        Assert.Contains("<label for=\"BankAccountNumber\">Číslo účtu</label>", page);
        Assert.Contains("id=\"BankAccountNumber\" name=\"BankAccountNumber\" value=\"123456789\"", page);
        Assert.Contains("id=\"Fee\" name=\"Fee\" value=\"25.50\"", page);
        // The tempered pattern (?:(?!legend).)* keeps the match within one language's fieldset, so
        // the text must belong to that legend.
        Assert.Matches("<legend>Čeština</legend>(?:(?!legend).)*name=\"Locales\\[0\\].CheckoutInfo\">\\s*Zaplaťte prosím převodem.</textarea>", Flat(page));
        Assert.Matches("<legend>English</legend>(?:(?!legend).)*name=\"Locales\\[1\\].ShortDescription\">\\s*By bank transfer</textarea>", Flat(page));
    }

    /// <summary>
    /// Newlines become spaces so that the regex dot, which does not match a newline by default, can
    /// span the whole fieldset.
    /// </summary>
    private static string Flat(string page) => page.Replace("\n", " ");

    [Fact]
    public async Task The_admin_menu_links_to_the_configuration()
    {
        await using var shop = new Shop();
        var admin = await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var dashboard = await admin.GetPageAsync("/Admin");
        // The plugin's own menu node, with its QR icon, must be present next to its Konfigurace
        // link.
        Assert.Contains("<span class=\"fas fa-qrcode\">QR platba</span>", dashboard);
        Assert.Contains("<a href=\"/Admin/QRPayment/Configure\" class=\"fas fa-cog\">Konfigurace</a>", dashboard);
    }
}
