/*
 * Tests invoice numbering and PDF download. ConfigureAsync posts the full supplier and numbering
 * form and checks the next-number preview the page renders. The tests then create invoices by hand
 * or by changing an order's status, and read the file name of the downloaded PDF to see which
 * number was used. A final test checks that customers can download only their own invoices.
 */
namespace Fendalia.Tests;

/// <summary>
/// 031: invoices for orders, created by hand or when the order is completed, downloaded as PDF by
/// the administrator and by the order's own customer.
/// </summary>
public class InvoiceTests
{
    /// <summary>
    /// The current UTC year followed by the sequence padded to four digits, so 42 gives the year
    /// followed by 0042.
    /// </summary>
    private static string Number(int sequence) => $"{DateTime.UtcNow.Year}{sequence:D4}";

    private static async Task<Browser> ConfigureAsync(Shop shop, Browser? admin = null, string mask = "{yyyy}{0:D4}", int next = 42, int? shown = null)
    {
        // Makes sure the outside servers are running before anything is posted; the Lazy start
        // means this happens once per test run.
        await OutsideServers.EnsureStartedAsync();
        admin ??= await shop.SignInAsync(Shop.AdminEmail, Shop.AdminPassword);
        var saved = await admin.PostFormAsync("/Admin/Invoice/Configure", new()
        {
            ["Enabled"] = "true", ["AllowManualCreation"] = "true", ["AutoCreateOnOrderCompleted"] = "true",
            ["InvoiceNumberFormatMask"] = mask, ["NextInvoiceNumber"] = next.ToString(), ["SupplierCompanyName"] = "Fendalia s.r.o.",
            ["SupplierStreetAddress"] = "Vodičkova 681/14", ["SupplierCity"] = "Praha", ["SupplierZipPostalCode"] = "11000",
            ["SupplierCountryId"] = "1", ["SupplierTaxId"] = "27604977", ["SupplierVatId"] = "CZ27604977", ["SupplierIsVatPayer"] = "true",
            ["SupplierBankAccount"] = "19-2000145399/0800"
        });
        // Rebuilds the preview the page should show: {yyyy} becomes the year, then the mask is
        // formatted with shown, or with next when shown is null. For example, FV{yyyy}-{0:D3} with
        // 50 gives FV, the year and -050.
        Assert.Contains($"<span class=\"next-invoice-preview\">{string.Format(mask.Replace("{yyyy}", DateTime.UtcNow.Year.ToString()), shown ?? next)}</span>", await saved.Content.ReadAsStringAsync());
        return admin;
    }

    [Fact]
    public async Task The_admin_creates_an_invoice_on_the_order_page_and_downloads_its_pdf()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        Assert.Contains("<a href=\"/Admin/Invoice/Configure\" class=\"fas fa-cog\">Konfigurace</a>", await admin.GetPageAsync("/Admin"));

        // Posts from the order edit page to CreateForOrder. The answer must then offer the
        // download link for that order.
        var created = await admin.PostFormAsync("/Admin/Order/Edit/1", new(), "/Admin/InvoiceOrder/CreateForOrder?orderId=1");
        Assert.Contains("/Admin/InvoiceOrder/DownloadByOrder?orderId=1", await created.Content.ReadAsStringAsync());

        var pdf = await admin.GetAsync("/Admin/InvoiceOrder/DownloadByOrder?orderId=1");
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType!.MediaType);
        // The PDF's file name is the invoice number, so this proves the first invoice took the
        // configured next number, 42.
        Assert.Equal($"{Number(42)}.pdf", pdf.Content.Headers.ContentDisposition!.FileName);
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(await pdf.Content.ReadAsByteArrayAsync(), 0, 4));
    }

    [Fact]
    public async Task Completing_an_order_creates_its_invoice_with_the_next_number_and_a_new_mask_applies_after()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        await admin.PostFormAsync("/Admin/Order/Edit/1", new(), "/Admin/InvoiceOrder/CreateForOrder?orderId=1");

        // Changes order 2 through ChangeOrderStatus with status id 30. With
        // AutoCreateOnOrderCompleted on, this alone must create its invoice.
        var completed = await admin.PostFormAsync("/Admin/Order/Edit/2", new() { ["id"] = "2", ["orderStatusId"] = "30" }, "/Admin/Order/ChangeOrderStatus");
        Assert.Contains("/Admin/InvoiceOrder/DownloadByOrder?orderId=2", await completed.Content.ReadAsStringAsync());
        var pdf = await admin.GetAsync("/Admin/InvoiceOrder/DownloadByOrder?orderId=2");
        // The automatic invoice takes 43, the number after the hand-made 42.
        Assert.Equal($"{Number(43)}.pdf", pdf.Content.Headers.ContentDisposition!.FileName);

        // The mask and next number saved on the configure page after those invoices apply to the next one.
        await ConfigureAsync(shop, admin, "FV{yyyy}-{0:D3}", 50);
        // Checks out a fresh order, so its invoice is the first one issued under the new mask.
        var (_, order) = await HeurekaXmlFeedTests.CheckoutAsync(shop);
        await admin.PostFormAsync($"/Admin/Order/Edit/{order.Id}", new(), $"/Admin/InvoiceOrder/CreateForOrder?orderId={order.Id}");
        pdf = await admin.GetAsync($"/Admin/InvoiceOrder/DownloadByOrder?orderId={order.Id}");
        Assert.Equal($"FV{DateTime.UtcNow.Year}-050.pdf", pdf.Content.Headers.ContentDisposition!.FileName);
    }

    [Fact]
    public async Task A_stale_configure_page_reuses_no_issued_number_and_a_new_mask_starts_its_series_low()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        await admin.PostFormAsync("/Admin/Order/Edit/1", new(), "/Admin/InvoiceOrder/CreateForOrder?orderId=1");

        // The form loaded before invoice 42 was issued still holds 42 when it is saved.
        await ConfigureAsync(shop, admin, shown: 43);
        // Even though next was saved as 42 again, order 2 still receives 43, so a stale form
        // cannot hand out a number twice.
        await admin.PostFormAsync("/Admin/Order/Edit/2", new(), "/Admin/InvoiceOrder/CreateForOrder?orderId=2");
        var pdf = await admin.GetAsync("/Admin/InvoiceOrder/DownloadByOrder?orderId=2");
        Assert.Equal($"{Number(43)}.pdf", pdf.Content.Headers.ContentDisposition!.FileName);

        // Saving a new mask with next 1 is accepted and the preview shows 001, even though higher
        // numbers were issued under the old mask.
        await ConfigureAsync(shop, admin, "FV{yyyy}-{0:D3}", 1);
        var (_, order) = await HeurekaXmlFeedTests.CheckoutAsync(shop);
        await admin.PostFormAsync($"/Admin/Order/Edit/{order.Id}", new(), $"/Admin/InvoiceOrder/CreateForOrder?orderId={order.Id}");
        pdf = await admin.GetAsync($"/Admin/InvoiceOrder/DownloadByOrder?orderId={order.Id}");
        // The new mask's series starts from the saved value, giving FV, the year and -001.
        Assert.Equal($"FV{DateTime.UtcNow.Year}-001.pdf", pdf.Content.Headers.ContentDisposition!.FileName);
    }

    [Fact]
    public async Task Only_the_orders_customer_downloads_its_invoice_and_an_order_without_one_has_none()
    {
        await using var shop = new Shop();
        var admin = await ConfigureAsync(shop);
        await admin.PostFormAsync("/Admin/Order/Edit/1", new(), "/Admin/InvoiceOrder/CreateForOrder?orderId=1");
        var customer = await shop.SignInAsync(Shop.CustomerEmail, Shop.CustomerPassword);

        Assert.Contains("/PublicInvoice/DownloadByOrder?orderId=1", await customer.GetPageAsync("/orderdetails/1"));
        // Order 2 has no invoice, so its details page offers no link.
        Assert.DoesNotContain("/PublicInvoice/DownloadByOrder", await customer.GetPageAsync("/orderdetails/2"));
        Assert.Equal("application/pdf", (await customer.GetAsync("/PublicInvoice/DownloadByOrder?orderId=1")).Content.Headers.ContentType!.MediaType);
        // Downloading the invoice of an order that has none answers 404 rather than an empty file.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await customer.GetAsync("/PublicInvoice/DownloadByOrder?orderId=2")).StatusCode);
        // The admin is not order 1's customer, so the public download refuses them with 403 even
        // though the invoice exists.
        Assert.Equal(System.Net.HttpStatusCode.Forbidden, (await admin.GetAsync("/PublicInvoice/DownloadByOrder?orderId=1")).StatusCode);
    }
}
