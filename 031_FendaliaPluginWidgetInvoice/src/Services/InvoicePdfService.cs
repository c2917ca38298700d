/*
 * Renders an invoice entity as a single-section A4 PDF with QuestPDF and returns the file bytes.
 * RenderAsync first makes sure the fonts are registered, picks a culture and fetches an optional
 * payment QR image; only then does it run the synchronous layout callbacks. Those callbacks fill
 * the header, body and footer slots, and the body in turn builds the items table. Every amount is
 * formatted through InvoiceFormattingHelper.FormatMoney with the same culture and the invoice
 * currency code, so the table cells, VAT recap and totals render consistently.
 */
using Fendalia.Plugin.Widget.Invoice.Domain;
using Fendalia.Plugin.Widget.Invoice.Helpers;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Globalization;

namespace Fendalia.Plugin.Widget.Invoice.Services;

public class InvoicePdfService : IInvoicePdfService
{
    // brand accent
    private const string Brand = "#00A6D6";

    /// <summary>
    /// The token is passed only to the QR fetch. The PDF itself is built synchronously by
    /// GeneratePdf once the QR bytes are known, so layout work cannot be cancelled.
    /// </summary>
    public async Task<byte[]> RenderAsync(InvoiceEntity inv, CancellationToken ct = default)
    {
        // Registration must happen before any layout, because the default text style below asks
        // for the "DejaVu Sans" family by name.
        QuestPdfFontRegistrar.EnsureRegistered();

        // An empty or whitespace LanguageCulture falls back to cs-CZ, so money formatting always
        // has a concrete culture.
        var culture = !string.IsNullOrWhiteSpace(inv.LanguageCulture)
            ? new CultureInfo(inv.LanguageCulture)
            : new CultureInfo("cs-CZ");

        // This is awaited up front because QuestPDF layout callbacks cannot await. A null or empty
        // result simply leaves the QR slot blank in ComposeBody.
        var qrPng = await CzechQrHelper.TryFetchCzechQrAsync(inv, ct);

        return Document
            .Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(20);
                    page.DefaultTextStyle(t => t.FontSize(9).FontFamily("DejaVu Sans"));

                    // QuestPDF repeats the header and footer on every page, while the content
                    // flows across as many pages as the items need.
                    page.Header().Element(c => ComposeHeader(c, inv));
                    page.Content().Element(c => ComposeBody(c, inv, culture, qrPng));
                    page.Footer().Element(c => ComposeFooter(c, inv));
                });
            })
            .GeneratePdf();
    }

    // ------------------------------------------------------------------ HEADER
    private static void ComposeHeader(IContainer container, InvoiceEntity m)
    {
        // The row has three parts: two relative columns (supplier block and title) share whatever
        // width is left after the fixed 90-point document-number box.
        container.PaddingBottom(5).Row(row =>
        {
            row.RelativeItem().Stack(stack =>
            {
                stack.Spacing(2);
                stack.Item().Text("Dodavatel").SemiBold().FontColor(Brand);
                stack.Item().Text(m.SupplierCompany).SemiBold();
                if (!string.IsNullOrWhiteSpace(m.SupplierStreetAddress1))
                    stack.Item().Text(m.SupplierStreetAddress1);
                // These lines are always emitted, even when their values are empty. For example,
                // an empty zip and city still produce a line containing a single space.
                stack.Item().Text($"{m.SupplierZipPostalCode} {m.SupplierCity}");
                stack.Item().Text(NullSafeCountry(m.SupplierCountryCode));
                // Both helpers return an empty string for missing values, so a supplier with
                // neither ID still prints a line of two spaces.
                stack.Item().Text($"{NullSafeIco(m.SupplierIco)}  {NullSafeDic(m.SupplierVatNumber)}");
                // Email and web are joined only when non-blank. With just a web address, the line
                // is that address alone, with no separator.
                var contact = string.Join("  ", new[] { m.SupplierEmail, m.SupplierWeb }
                    .Where(x => !string.IsNullOrWhiteSpace(x)));
                if (!string.IsNullOrWhiteSpace(contact)) stack.Item().Text(contact);
                if (!string.IsNullOrWhiteSpace(m.SupplierPhoneNumber)) stack.Item().Text(m.SupplierPhoneNumber);
            });

            row.RelativeItem().AlignCenter().Stack(s =>
            {
                s.Item().Text("Faktura – daňový doklad").SemiBold().FontSize(14);
            });

            row.ConstantItem(90).Height(36)
                .Border(1).BorderColor(Brand).Padding(6).AlignMiddle().AlignCenter()
                .Text(InvoiceFormattingHelper.BuildDocumentNumber(m)).SemiBold().FontSize(12);
        });
    }

    // ------------------------------------------------------------------ BODY
    private static void ComposeBody(IContainer container, InvoiceEntity m, CultureInfo culture, byte[]? qrPng)
    {
        container.PaddingTop(8).Stack(stack =>
        {
            stack.Spacing(10);

            // === Row 1 : buyer card | dates card ===
            stack.Item().Row(row =>
            {
                // The buyer card and dates card each take half of the remaining width, split by a
                // fixed 12-point gap.
                row.RelativeItem().Border(1).BorderColor("#e0e0e0").Padding(8).Stack(s =>
                {
                    s.Item().Text("Odběratel").SemiBold().FontColor(Brand);
                    // The second argument is the buyer's full name. Trim removes the stray space
                    // when one part is missing, so " Novák" becomes "Novák".
                    s.Item().Text(InvoiceFormattingHelper.DisplayOr(m.PurchaserCompany,
                        $"{m.PurchaserFirstName} {m.PurchaserLastName}".Trim())).SemiBold();
                    s.Item().Text(m.PurchaserStreetAddress1);
                    s.Item().Text($"{m.PurchaserZipPostalCode} {m.PurchaserCity}");
                    s.Item().Text(m.PurchaserCountryCode);
                    // Null entries are filtered out so the three-space separator appears only when
                    // both IČ and DIČ exist. If neither exists, the join is empty and no line is
                    // added.
                    var detail = string.Join("   ", new[]
                        {
                            string.IsNullOrWhiteSpace(m.PurchaserIco) ? null : $"IČ: {m.PurchaserIco}",
                            string.IsNullOrWhiteSpace(m.PurchaserVatNumber) ? null : $"DIČ: {m.PurchaserVatNumber}"
                        }
                        .Where(x => x is not null));
                    if (!string.IsNullOrWhiteSpace(detail)) s.Item().Text(detail);
                });

                row.ConstantItem(12);

                row.RelativeItem().Border(1).BorderColor("#e0e0e0").Padding(8).Grid(g =>
                {
                    // With two columns and each KeyValue adding two one-column items, every label
                    // and value pair occupies exactly one grid row.
                    g.Columns(2);
                    KeyValue(g, "Datum vystavení", InvoiceFormattingHelper.FormatDate(m.IssueDateUtc));
                    // When no separate VAT effective date is stored, the issue date is printed in
                    // its place.
                    KeyValue(g, "Datum zdan. plnění", InvoiceFormattingHelper.FormatDate(m.VatEffectiveDateUtc ?? m.IssueDateUtc));
                    KeyValue(g, "Datum splatnosti",  InvoiceFormattingHelper.FormatDate(m.DueDateUtc));
                });
            });

            // === Row 2 : payment info | amount to pay ===
            stack.Item().Row(r =>
            {
                // Text in this banner is forced white because it sits on the brand-colour
                // background.
                r.RelativeItem().Background(Brand).Padding(8).Row(rr =>
                {
                    rr.RelativeItem().Stack(col =>
                    {
                        col.Item().Text("PLATEBNÍ ÚDAJE").SemiBold().FontColor("#ffffff");
                        col.Item().Text($"Bankovní účet: {m.SupplierBankAccount}").FontColor("#ffffff");
                        var extra = string.Join("    ", new[]
                            {
                                string.IsNullOrWhiteSpace(m.SupplierIban) ? null : $"IBAN: {m.SupplierIban}",
                                string.IsNullOrWhiteSpace(m.SupplierSwift) ? null : $"SWIFT: {m.SupplierSwift}"
                            }
                            .Where(x => x is not null));
                        if (!string.IsNullOrWhiteSpace(extra)) col.Item().Text(extra).FontColor("#ffffff");
                    });

                    rr.ConstantItem(16);

                    // The symbols column is capped at 170 points so that it doesn't widen at the
                    // expense of the bank account text.
                    rr.RelativeItem().Element(c => c.MaxWidth(170)).Stack(col =>
                    {
                        col.Item().Text("Symboly").SemiBold().FontColor("#ffffff");
                        if (!string.IsNullOrWhiteSpace(m.VariableSymbol)) col.Item().Text($"variabilní: {m.VariableSymbol}").FontColor("#ffffff");
                        if (!string.IsNullOrWhiteSpace(m.ConstantSymbol)) col.Item().Text($"konstantní: {m.ConstantSymbol}").FontColor("#ffffff");
                        if (!string.IsNullOrWhiteSpace(m.SpecificSymbol)) col.Item().Text($"specifický: {m.SpecificSymbol}").FontColor("#ffffff");
                    });

                    rr.ConstantItem(16);

                    // The amount-due box has a fixed width of 170 and a height of 40, so it keeps
                    // its size regardless of how long the formatted total is.
                    rr.ConstantItem(170).Element(c => c
                        .Border(1)
                        .BorderColor("#ffffff")
                        .PaddingVertical(6)
                        .PaddingHorizontal(10)
                        .Height(40)
                        .AlignMiddle())
                        .Stack(s =>
                        {
                            s.Item().AlignCenter()
                                 .Text("K úhradě").SemiBold().FontColor("#ffffff");
                            s.Item().AlignCenter()
                                 .Text(InvoiceFormattingHelper.FormatMoney(m.TotalIncludingVat, m.CurrencyCode, culture))
                                 .SemiBold()
                                 .FontSize(14)
                                 .FontColor("#ffffff");
                        });
                });

                r.ConstantItem(12);

                // QR
                r.ConstantItem(120).PaddingLeft(0).Stack(q =>
                {
                    // The pattern rejects both null and zero-length arrays, so an empty download
                    // never reaches Image().
                    if (qrPng is { Length: > 0 })
                    {
                        q.Item().Border(1).BorderColor("#e0e0e0").Padding(3)
                         .Width(110).Height(110).AlignCenter()
                         .Image(qrPng, ImageScaling.FitArea);
                    }
                });
            });

            // === Items table ===
            stack.Item().Element(c => ComposeItemsTable(c, m, culture));

            // === Summary ===
            stack.Item().AlignRight().Width(320).Stack(rs =>
            {
                // BOX with breakdown per VAT rate
                rs.Item()
                    .MinHeight(90)
                    .Border(1).BorderColor("#e0e0e0")
                    .Padding(6)
                    .Stack(s =>
                    {
                        s.Item().Text("REKAPITULACE").SemiBold().FontColor(Brand);

                        s.Item().Table(t =>
                        {
                            t.ColumnsDefinition(c =>
                            {
                                c.RelativeColumn(2);
                                c.RelativeColumn(3);
                                c.RelativeColumn(3);
                                c.RelativeColumn(3);
                            });

                            t.Header(h =>
                            {
                                static void hdr(TableCellDescriptor d, string text) =>
                                    d.Cell().PaddingVertical(3).Text(text).SemiBold();

                                hdr(h, "");
                                hdr(h, "");
                                hdr(h, "");
                                hdr(h, "");
                            });

                            // Items are grouped by VAT rate and summed. For example, two 21 %
                            // lines with bases 100 and 50 and VAT 21 and 10.5 become one row
                            // showing 21 %, 150, 31.5 and 181.5, with rows ordered by ascending
                            // rate.
                            var breakdown = m.Items
                                .GroupBy(i => i.TaxRatePercent)
                                .Select(g => new
                                {
                                    Rate = g.Key,
                                    Base = g.Sum(x => x.PriceExclVat),
                                    Vat = g.Sum(x => x.TaxAmount)
                                })
                                .OrderBy(x => x.Rate)
                                .ToList();

                            foreach (var vr in breakdown)
                            {
                                // The rate uses the current thread culture, not the invoice
                                // culture, because the interpolation passes no format provider.
                                // "0.#" prints 21 as "21" and 12.5 as "12.5" or "12,5".
                                t.Cell().PaddingVertical(2).Text($"{vr.Rate:0.#} %");
                                t.Cell().PaddingVertical(2).Text(InvoiceFormattingHelper.FormatMoney(vr.Base, m.CurrencyCode, culture));
                                t.Cell().PaddingVertical(2).Text(InvoiceFormattingHelper.FormatMoney(vr.Vat, m.CurrencyCode, culture));
                                // The gross column is computed here from the grouped sums, not
                                // read from the items' PriceInclVat.
                                t.Cell().PaddingVertical(2).Text(InvoiceFormattingHelper.FormatMoney(vr.Base + vr.Vat, m.CurrencyCode, culture));
                            }
                        });
                    });

                rs.Item().Height(8);

                // TOTAL banner gets its own stack so it doesn’t steal layout from the big box.
                rs.Item().Background(Brand).Padding(8).Stack(s =>
                {
                    s.Item().AlignCenter().Text("Celkem k úhradě:").SemiBold().FontColor("#ffffff");
                    s.Item().AlignCenter().Text(
                        InvoiceFormattingHelper.FormatMoney(m.TotalIncludingVat, m.CurrencyCode, culture))
                        .SemiBold()
                        .FontSize(14)
                        .FontColor("#ffffff");
                });
            });
        });

        // =====================================================================
        static void KeyValue(GridDescriptor g, string label, string value)
        {
            // Label and value are each added as one-column items, so two calls fill one row of the
            // two-column grid.
            g.Item(1).Text(label).SemiBold().FontColor("#757575");
            g.Item(1).Text(value);
        }
    }

    /// <summary>
    /// Builds the line-item table. Each item row and the subtotal row must add exactly eight cells
    /// to match the eight column definitions. Otherwise QuestPDF would wrap cells into the wrong
    /// columns.
    /// </summary>
    private static void ComposeItemsTable(IContainer container, InvoiceEntity m, CultureInfo culture)
    {
        container.Table(table =>
        {
            // The relative widths sum to 17.6, so the description column gets 5/17.6 of the table
            // width.
            table.ColumnsDefinition(cols =>
            {
                cols.RelativeColumn(5);
                cols.RelativeColumn(2);
                cols.RelativeColumn(1.4f);
                cols.RelativeColumn(2.2f);
                cols.RelativeColumn(1.0f);
                cols.RelativeColumn(2.0f);
                cols.RelativeColumn(2.0f);
                cols.RelativeColumn(2.0f);
            });

            // header – svetlešedý zvýraznený riadok so všetkými popisekmi
            static void hdr(TableCellDescriptor d, string text) =>
                d.Cell().Background("#eeeeee").PaddingVertical(5).PaddingHorizontal(3).Text(text).SemiBold();

            // QuestPDF repeats a table header on each page the table spans, so long item lists
            // keep their column labels.
            table.Header(h =>
            {
                hdr(h, "Označení dodávky");
                hdr(h, "SKU");
                hdr(h, "Počet\nm.j.");
                hdr(h, "Cena za\nm.j.");
                hdr(h, "DPH\n%");
                hdr(h, "Bez DPH");
                hdr(h, "DPH");
                hdr(h, "Celkem");
            });

            // Rows follow DisplayOrder, not the collection order. The VAT recap in ComposeBody
            // groups the same items without regard to order.
            foreach (var i in m.Items.OrderBy(x => x.DisplayOrder))
            {
                table.Cell().PaddingVertical(3).PaddingHorizontal(3).Text(i.ProductName ?? "");
                // Replacing spaces with non-breaking spaces keeps a SKU on one line instead of
                // letting it wrap inside the narrow column.
                var skuText = (i.Sku ?? "").Replace(' ', '\u00A0');
                table.Cell().PaddingVertical(3).PaddingHorizontal(3).Text(skuText);

                // "0.##" drops trailing zeros (3 prints as "3", 2.5 as "2.5"). The unit defaults
                // to "ks" and is joined with a non-breaking space so the number and unit stay
                // together.
                var qtyText = $"{i.Quantity:0.##}\u00A0{(string.IsNullOrWhiteSpace(i.Unit) ? "ks" : i.Unit)}";
                table.Cell().PaddingVertical(3).PaddingHorizontal(3).AlignRight().Text(qtyText);

                table.Cell().PaddingVertical(3).PaddingHorizontal(3)
                     .Element(c => ShowCurrency(c, i.UnitPriceExclVat, m.CurrencyCode, culture));

                table.Cell().PaddingVertical(3).PaddingHorizontal(3).AlignRight()
                     .Text($"{i.TaxRatePercent:0.#}");

                table.Cell().PaddingVertical(3).PaddingHorizontal(3)
                     .Element(c => ShowCurrency(c, i.PriceExclVat, m.CurrencyCode, culture));

                table.Cell().PaddingVertical(3).PaddingHorizontal(3)
                     .Element(c => ShowCurrency(c, i.TaxAmount, m.CurrencyCode, culture));

                table.Cell().PaddingVertical(3).PaddingHorizontal(3)
                     .Element(c => ShowCurrency(c, i.PriceInclVat, m.CurrencyCode, culture));
            }

            // subtotal
            table.Cell().ColumnSpan(5).AlignRight().Text("Mezisoučet bez DPH:").SemiBold();
            // The label spans the first five columns, so these three bold cells line up under Bez
            // DPH, DPH and Celkem.
            table.Cell().Element(c => ShowCurrency(c, m.TotalExcludingVat, m.CurrencyCode, culture, true));
            table.Cell().Element(c => ShowCurrency(c, m.TaxTotal, m.CurrencyCode, culture, true));
            table.Cell().Element(c => ShowCurrency(c, m.TotalIncludingVat, m.CurrencyCode, culture, true));
        });
    }

    /// <summary>
    /// Builds a left block of grey notes plus a right-aligned page counter. Only non-blank supplier
    /// details appear, each joined by its own separator.
    /// </summary>
    private static void ComposeFooter(IContainer container, InvoiceEntity m)
    {
        // ---- contact line built of non-empty chunks
        var contactParts = new List<string>();
        if (!string.IsNullOrWhiteSpace(m.SupplierEmail)) contactParts.Add(m.SupplierEmail);
        if (!string.IsNullOrWhiteSpace(m.SupplierWeb)) contactParts.Add(m.SupplierWeb);
        if (!string.IsNullOrWhiteSpace(m.SupplierPhoneNumber)) contactParts.Add(m.SupplierPhoneNumber);
        // With only email and phone, this gives "email | phone". With none, it is an empty string
        // and is skipped below.
        var contact = string.Join(" | ", contactParts);

        // IČ, DIČ line (skip empty)
        var icoLine = string.IsNullOrWhiteSpace(m.SupplierIco) ? "" : $"IČ {m.SupplierIco}";
        var dicLine = string.IsNullOrWhiteSpace(m.SupplierVatNumber) ? "" : $"DIČ {m.SupplierVatNumber}";
        // Company, IČ and DIČ are joined with " · " after blank parts are dropped, so a supplier
        // with only a company name prints just that name.
        var idLine = string.Join(" · ", new[] { m.SupplierCompany, icoLine, dicLine }
                                          .Where(x => !string.IsNullOrWhiteSpace(x)));

        container.PaddingTop(8).Row(row =>
        {
            row.RelativeItem().Stack(s =>
            {
                s.Item()
                    .Text("Doklad byl vytvořen elektronicky a je platný bez podpisu a razítka.")
                    .FontSize(8).FontColor("#757575");

                // The fixed signature is always appended last, so the footer line is never empty
                // even when the supplier has no ID or contact data.
                const string signLine = "Provozováno na nopCommerce · Generováno modulem Fendalia Invoice";
                var footerParts = new List<string>();
                if (!string.IsNullOrWhiteSpace(idLine)) footerParts.Add(idLine);
                if (!string.IsNullOrWhiteSpace(contact)) footerParts.Add(contact);
                footerParts.Add(signLine);

                s.Item()
                    .Text(string.Join(" | ", footerParts))
                    .FontSize(8)
                    .FontColor("#757575");
            });

            // The page number and total page count are filled in by QuestPDF at generation time,
            // giving text such as "Strana 2 / 3".
            row.ConstantItem(80).AlignRight().Text(t =>
            {
                t.Span("Strana ").FontSize(8);
                t.CurrentPageNumber().FontSize(8);
                t.Span(" / ").FontSize(8);
                t.TotalPages().FontSize(8);
            });
        });
    }

    // --------------------------------------------------------------------- amount | currency cell
    private static void ShowCurrency(
        IContainer cell,
        decimal value,
        string currency,
        CultureInfo ci,
        bool bold = false)
    {
        var parts = InvoiceFormattingHelper.FormatMoney(value, currency, ci).Split(' ');
        // Rejoining every part except the last keeps any ordinary spaces used as group separators
        // inside the amount.
        var amount = string.Join(" ", parts.Take(parts.Length - 1));
        var curr = parts.LastOrDefault() ?? currency;

        cell.Row(r =>
        {
            if (bold)
            {
                r.RelativeItem().AlignRight().Text(amount).SemiBold();
                r.ConstantItem(22).AlignRight().Text(curr).SemiBold();
            }
            else
            {
                r.RelativeItem().AlignRight().Text(amount);
                r.ConstantItem(22).AlignRight().Text(curr);
            }
        });
    }

    /// <summary>
    /// These three helpers turn null or whitespace into an empty string so the header's
    /// interpolated lines never print a bare label. NullSafeCountry otherwise returns the value
    /// unchanged.
    /// </summary>
    private static string NullSafeIco(string? v) => !string.IsNullOrWhiteSpace(v) ? $"IČ: {v}" : string.Empty;
    private static string NullSafeDic(string? v) => !string.IsNullOrWhiteSpace(v) ? $"DIČ: {v}" : string.Empty;
    private static string NullSafeCountry(string? v) => !string.IsNullOrWhiteSpace(v) ? v : string.Empty;
}
