/*
 * Renders an invoice entity into a one-document A4 PDF with QuestPDF and returns the bytes.
 * RenderAsync first registers fonts, resolves the formatting culture and fetches the Czech QR
 * payment image. It then builds one page whose header, body and footer are filled by the Compose
 * methods. ComposeBody calls ComposeItemsTable and the small cell helpers, and all money goes
 * through MoneyCell or FormatMoney using the same culture and currency code. The methods share no
 * state beyond the Brand colour constant.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Domain;
using Fendalia.Plugin.Widget.Invoice.Services.Helpers;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Fendalia.Plugin.Widget.Invoice.Services.Implementations;

/// <summary>
/// Generátor PDF (QuestPDF) – portrét A4, záhlaví, tabulka položek,
/// členění DPH, bankovní údaje, Česká QR platba a patička.
/// </summary>
public class InvoicePdfService : IInvoicePdfService
{
    /// <summary>
    /// Accent colour used for section titles, the header number box and the filled payment and
    /// total panels.
    /// </summary>
    private const string Brand = "#00A6D6";

    /// <summary>
    /// Only the QR fetch is awaited; the layout and GeneratePdf run synchronously after it, so
    /// cancellation via ct can only take effect during that fetch.
    /// </summary>
    public async Task<byte[]> RenderAsync(InvoiceEntity inv, CancellationToken ct = default)
    {
        // Runs before any layout is built; the page's default style below names the DejaVu Sans
        // family.
        QuestPdfFontRegistrar.EnsureRegistered();

        // An empty or whitespace LanguageCulture falls back to cs-CZ, while an unknown culture
        // name makes the CultureInfo constructor throw before any PDF work starts.
        var culture = !string.IsNullOrWhiteSpace(inv.LanguageCulture)
            ? new System.Globalization.CultureInfo(inv.LanguageCulture)
            : new System.Globalization.CultureInfo("cs-CZ");

        // The result may be null or empty; ComposeBody then leaves the QR column blank instead of
        // failing.
        var qrBytes = await CzechQrHelper.TryFetchCzechQrAsync(inv, ct);

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(20);
                // Every text element inherits 9-point DejaVu Sans unless it sets its own size, as
                // the titles and totals do.
                page.DefaultTextStyle(t => t.FontSize(9).FontFamily("DejaVu Sans"));

                // QuestPDF repeats the header and footer on each page, while the content flows
                // across pages as the items table grows.
                page.Header().Element(c => ComposeHeader(c, inv));
                page.Content().Element(c => ComposeBody(c, inv, culture, qrBytes));
                page.Footer().Element(c => ComposeFooter(c, inv));
            });
        }).GeneratePdf();
    }

    #region Header

    /// <summary>
    /// Lays out three columns: a supplier address block, a centred document title and a fixed
    /// 90-point bordered box holding BuildDocumentNumber.
    /// </summary>
    private static void ComposeHeader(IContainer container, InvoiceEntity m)
    {
        container.PaddingBottom(5).Row(row =>
        {
            row.RelativeItem().Stack(stack =>
            {
                stack.Spacing(2);
                stack.Item().Text("Dodavatel").SemiBold().FontColor(Brand);
                stack.Item().Text(m.SupplierCompany).SemiBold();
                if (!string.IsNullOrWhiteSpace(m.SupplierStreetAddress1))
                    stack.Item().Text(m.SupplierStreetAddress1);
                // Printed even when both parts are empty, leaving a line that holds a single
                // space.
                stack.Item().Text($"{m.SupplierZipPostalCode} {m.SupplierCity}");
                stack.Item().Text(RequirePresentOrEmpty(m.SupplierCountryCode));
                // Each identifier is prefixed only when present, so a missing IČ gives "  DIČ: …"
                // with leading spaces, and a line is still emitted when both are missing.
                stack.Item().Text($"{RequirePresentLabelOrEmpty(m.SupplierIco, "IČ: ")}  {RequirePresentLabelOrEmpty(m.SupplierVatNumber, "DIČ: ")}");
                // Email and web are joined with two spaces and blanks are dropped, so the line is
                // skipped entirely when neither is set.
                var contact = string.Join("  ", new[] { m.SupplierEmail, m.SupplierWeb }.Where(x => !string.IsNullOrWhiteSpace(x)));
                if (!string.IsNullOrWhiteSpace(contact))
                    stack.Item().Text(contact);
                if (!string.IsNullOrWhiteSpace(m.SupplierPhoneNumber))
                    stack.Item().Text(m.SupplierPhoneNumber);
            });

            row.RelativeItem().AlignCenter().Stack(s =>
            {
                s.Item().Text("Faktura – daňový doklad").SemiBold().FontSize(14);
            });

            // Fixed width and height keep the number box the same size whatever the lengths of the
            // other two columns.
            row.ConstantItem(90).Height(36)
                .Border(1).BorderColor(Brand)
                .Padding(6)
                .AlignMiddle()
                .AlignCenter()
                .Text(m.BuildDocumentNumber())
                .SemiBold()
                .FontSize(12);
        });
    }

    #endregion

    #region Body

    /// <summary>
    /// Stacks four blocks with 10 points between them: purchaser and dates, the payment panel with
    /// QR, the items table, and a right-aligned VAT recapitulation with the grand total.
    /// </summary>
    private static void ComposeBody(IContainer container, InvoiceEntity m, System.Globalization.CultureInfo culture, byte[]? qrPng)
    {
        container.PaddingTop(8).Stack(stack =>
        {
            stack.Spacing(10);

            stack.Item().Row(row =>
            {
                row.RelativeItem().Border(1).BorderColor("#e0e0e0").Padding(8).Stack(s =>
                {
                    s.Item().Text("Odběratel").SemiBold().FontColor(Brand);
                    // The company name goes to DisplayOr with the trimmed first and last name as
                    // the alternative, so a name with one part missing loses its stray space.
                    s.Item().Text((m.PurchaserCompany.DisplayOr($"{m.PurchaserFirstName} {m.PurchaserLastName}".Trim()))).SemiBold();
                    s.Item().Text(m.PurchaserStreetAddress1);
                    s.Item().Text($"{m.PurchaserZipPostalCode} {m.PurchaserCity}");
                    s.Item().Text(m.PurchaserCountryCode);
                    // Null entries are filtered before joining, so only present identifiers appear
                    // and an empty result suppresses the line.
                    var idLine = string.Join("   ",
                        new[] {
                            string.IsNullOrWhiteSpace(m.PurchaserIco) ? null : "IČ: " + m.PurchaserIco,
                            string.IsNullOrWhiteSpace(m.PurchaserVatNumber) ? null : "DIČ: " + m.PurchaserVatNumber }
                            .Where(x => x is not null));
                    if (!string.IsNullOrWhiteSpace(idLine))
                        s.Item().Text(idLine);
                });

                // Fixed 12-point gap between the purchaser box and the dates box.
                row.ConstantItem(12);

                row.RelativeItem().Border(1).BorderColor("#e0e0e0").Padding(8).Grid(g =>
                {
                    g.Columns(2);
                    // Each RowField call fills one row of the two-column grid: the label in the
                    // first column, the value in the second.
                    RowField(g, "Datum vystavení", InvoiceFormattingHelper.FormatDate(m.IssueDateUtc, "dd.MM.yyyy"));
                    // When VatEffectiveDateUtc is null, the taxable-supply date shows the issue
                    // date.
                    RowField(g, "Datum zdan. plnění", InvoiceFormattingHelper.FormatDate(m.VatEffectiveDateUtc ?? m.IssueDateUtc, "dd.MM.yyyy"));
                    RowField(g, "Datum splatnosti", InvoiceFormattingHelper.FormatDate(m.DueDateUtc, "dd.MM.yyyy"));
                });
            });

            stack.Item().Row(r =>
            {
                // The brand-coloured panel has three parts separated by 16-point gaps: bank
                // account details, payment symbols and a fixed 170-point amount-due box.
                r.RelativeItem().Background(Brand).Padding(8).Row(rr =>
                {
                    rr.RelativeItem().Column(col =>
                    {
                        col.Item().Text("PLATEBNÍ ÚDAJE").FontColor(Colors.White).SemiBold();
                        col.Item().Text($"Bankovní účet: {m.SupplierBankAccount}").FontColor(Colors.White);
                        var li = string.Join("    ", new[] {
                            string.IsNullOrWhiteSpace(m.SupplierIban) ? null : "IBAN: " + m.SupplierIban,
                            string.IsNullOrWhiteSpace(m.SupplierSwift) ? null : "SWIFT: " + m.SupplierSwift }
                            .Where(x => x is not null));
                        if (!string.IsNullOrWhiteSpace(li))
                            col.Item().Text(li).FontColor(Colors.White);
                    });

                    rr.ConstantItem(16);

                    // The symbols column is capped at 170 points; each symbol line is printed only
                    // when its value is present.
                    rr.RelativeItem().Element(c => c.MaxWidth(170)).Column(col =>
                    {
                        col.Item().Text("Symboly").FontColor(Colors.White).SemiBold();
                        if (!string.IsNullOrWhiteSpace(m.VariableSymbol))
                            col.Item().Text($"variabilní: {m.VariableSymbol}").FontColor(Colors.White);
                        if (!string.IsNullOrWhiteSpace(m.ConstantSymbol))
                            col.Item().Text($"konstantní: {m.ConstantSymbol}").FontColor(Colors.White);
                        if (!string.IsNullOrWhiteSpace(m.SpecificSymbol))
                            col.Item().Text($"specifický: {m.SpecificSymbol}").FontColor(Colors.White);
                    });

                    rr.ConstantItem(16);

                    rr.ConstantItem(170).Element(c =>
                    {
                        c.Border(1).BorderColor(Colors.White).PaddingVertical(6).PaddingHorizontal(10)
                            .Height(40).AlignMiddle()
                            .Column(s =>
                            {
                                s.Item().AlignCenter().Text("K úhradě").FontColor(Colors.White).SemiBold();
                                s.Item().AlignCenter().Text($"{m.TotalIncludingVat.FormatMoney(m.CurrencyCode, culture)}")
                                    .FontColor(Colors.White).SemiBold().FontSize(14);
                            });
                    });
                });

                r.ConstantItem(12);

                // The 120-point column is reserved even without a QR image, so the payment panel
                // keeps the same width either way.
                r.ConstantItem(120).PaddingLeft(0).Column(q =>
                {
                    // An empty byte array is treated like null, so Image is never given zero
                    // bytes.
                    if (qrPng is not null && qrPng.Length > 0)
                    {
                        q.Item().Border(1).BorderColor("#e0e0e0").Padding(3)
                            .Width(110).Height(110)
                            .AlignCenter()
                            .Image(qrPng, ImageScaling.FitArea);
                    }
                });
            });

            // ITEMS
            stack.Item().Element(c => ComposeItemsTable(c, m, culture));

            // SUMMARY right-aligned
            stack.Item().AlignRight().Width(320).Column(rs =>
            {
                // MinHeight keeps the recap box at least 90 points tall even with a single VAT
                // rate.
                rs.Item().MinHeight(90).Border(1).BorderColor("#e0e0e0").Padding(6).Column(s =>
                {
                    s.Item().Text("REKAPITULACE").FontColor(Brand).SemiBold();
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
                            HeaderCell(h, "");
                            HeaderCell(h, "");
                            HeaderCell(h, "");
                            HeaderCell(h, "");
                        });

                        // One row per VAT rate
                        var rates = m.Items
                            .GroupBy(i => i.TaxRatePercent)
                            .Select(g => new { Rate = g.Key, Base = g.Sum(x => x.PriceExclVat), Vat = g.Sum(x => x.TaxAmount) })
                            .OrderBy(x => x.Rate).ToList();
                        // Items are grouped by tax rate with base and VAT summed and sorted by
                        // rate ascending; for example, two 21 % items with bases 100 and 50 and
                        // VAT 21 and 10.5 give one row of 21 %, 150, 31.5 and 181.5.
                        foreach (var r in rates)
                        {
                            // The 0.# format drops a zero fraction, so 21 prints as "21 %" and
                            // 12.5 keeps its one decimal.
                            t.Cell().PaddingVertical(2).Text($"{r.Rate:0.#} %");
                            t.Cell().PaddingVertical(2).Text(r.Base.FormatMoney(m.CurrencyCode, culture));
                            t.Cell().PaddingVertical(2).Text(r.Vat.FormatMoney(m.CurrencyCode, culture));
                            // The gross figure for each rate is recomputed as base plus VAT rather
                            // than summed from the items' PriceInclVat.
                            t.Cell().PaddingVertical(2).Text((r.Base + r.Vat).FormatMoney(m.CurrencyCode, culture));
                        }
                    });
                });

                // 8-point spacer between the recap box and the grand total panel.
                rs.Item().Height(8);

                rs.Item().Background(Brand).Padding(8).Column(s =>
                {
                    s.Item().AlignCenter().Text("Celkem k úhradě:").FontColor(Colors.White).SemiBold();
                    // Shows the same TotalIncludingVat as the amount-due box in the payment panel,
                    // so both come from the stored total, not from the per-rate sums.
                    s.Item().AlignCenter().Text($"{m.TotalIncludingVat.FormatMoney(m.CurrencyCode, culture)}")
                        .FontColor(Colors.White).SemiBold().FontSize(14);
                });
            });
        });
    }

    #endregion

    #region Items table

    /// <summary>
    /// Builds an eight-column table; the column definitions, the header cells and the cells added
    /// for each item and for the totals row must all stay at eight, because QuestPDF places cells
    /// left to right and wraps to a new row after the eighth.
    /// </summary>
    private static void ComposeItemsTable(IContainer container, InvoiceEntity m, System.Globalization.CultureInfo culture)
    {
        container.Table(table =>
        {
            // Relative weights share the available width; the product column gets 5 of the 17.6
            // total units.
            table.ColumnsDefinition(cols =>
            {
                cols.RelativeColumn(5); // Produkt
                cols.RelativeColumn(2); // SKU
                cols.RelativeColumn(1.4f); // Množství
                cols.RelativeColumn(2.2f); // Cena bez DPH
                cols.RelativeColumn(1);    // Sazba
                cols.RelativeColumn(2);    // Bez DPH
                cols.RelativeColumn(2);    // DPH
                cols.RelativeColumn(2);    // Celkem s DPH
            });

            table.Header(h =>
            {
                ItemsHeaderCell(h, "Označení dodávky");
                ItemsHeaderCell(h, "SKU");
                ItemsHeaderCell(h, "Počet\nm.j.");
                ItemsHeaderCell(h, "Cena za\nm.j.");
                ItemsHeaderCell(h, "DPH\n%");
                ItemsHeaderCell(h, "Bez DPH");
                ItemsHeaderCell(h, "DPH");
                ItemsHeaderCell(h, "Celkem");
            });

            // Rows follow DisplayOrder, not the collection order.
            foreach (var i in m.Items.OrderBy(x => x.DisplayOrder))
            {
                table.Cell().PaddingHorizontal(3).PaddingVertical(3).Text(i.ProductName ?? "");
                // non-breaking spaces to keep the SKU on one line
                var sku = (i.Sku ?? "").Replace(' ', '\u00A0');
                table.Cell().PaddingHorizontal(3).PaddingVertical(3).Text(sku);
                // The 0.## format trims trailing zeros (2.500 becomes "2.5"), a blank unit
                // defaults to "ks", and the non-breaking space keeps the number and the unit
                // together.
                var qty = $"{i.Quantity:0.##}\u00A0{(string.IsNullOrWhiteSpace(i.Unit) ? "ks" : i.Unit)}";
                table.Cell().PaddingHorizontal(3).PaddingVertical(3).AlignRight().Text(qty);
                // The unit price, line base, line VAT and line total cells all go through
                // MoneyCell, so the amounts line up right and the currency sits in its own narrow
                // column.
                table.Cell().PaddingHorizontal(3).PaddingVertical(3).Element(c => MoneyCell(c, i.UnitPriceExclVat, m.CurrencyCode, culture));
                table.Cell().PaddingHorizontal(3).PaddingVertical(3).AlignRight().Text($"{i.TaxRatePercent:0.#}");
                table.Cell().PaddingHorizontal(3).PaddingVertical(3).Element(c => MoneyCell(c, i.PriceExclVat, m.CurrencyCode, culture));
                table.Cell().PaddingHorizontal(3).PaddingVertical(3).Element(c => MoneyCell(c, i.TaxAmount, m.CurrencyCode, culture));
                table.Cell().PaddingHorizontal(3).PaddingVertical(3).Element(c => MoneyCell(c, i.PriceInclVat, m.CurrencyCode, culture));
            }

            // summary row (Mezisoučet bez DPH / DPH / Celkem)
            table.Cell().ColumnSpan(5).AlignRight().Text("Mezisoučet bez DPH:").SemiBold();
            // The label above spans the first five columns, so these three bold totals fall under
            // the Bez DPH, DPH and Celkem columns and complete the eight-cell row.
            table.Cell().Element(c => MoneyCell(c, m.TotalExcludingVat, m.CurrencyCode, culture, bold: true));
            table.Cell().Element(c => MoneyCell(c, m.TaxTotal, m.CurrencyCode, culture, bold: true));
            table.Cell().Element(c => MoneyCell(c, m.TotalIncludingVat, m.CurrencyCode, culture, bold: true));
        });
    }

    #endregion

    #region Footer

    /// <summary>
    /// Builds one grey 8-point info line from the supplier identity, the contact details and a
    /// fixed product line, with a page counter on the right.
    /// </summary>
    private static void ComposeFooter(IContainer container, InvoiceEntity m)
    {
        var contact = new List<string>();
        if (!string.IsNullOrWhiteSpace(m.SupplierEmail)) contact.Add(m.SupplierEmail);
        if (!string.IsNullOrWhiteSpace(m.SupplierWeb)) contact.Add(m.SupplierWeb);
        if (!string.IsNullOrWhiteSpace(m.SupplierPhoneNumber)) contact.Add(m.SupplierPhoneNumber);

        // Blank parts are filtered out, so with only a company name the line is just that name,
        // without separators.
        var idLine = string.Join(" · ", new[]
        {
            m.SupplierCompany,
            string.IsNullOrWhiteSpace(m.SupplierIco) ? "" : "IČ " + m.SupplierIco,
            string.IsNullOrWhiteSpace(m.SupplierVatNumber) ? "" : "DIČ " + m.SupplierVatNumber
        }.Where(x => !string.IsNullOrWhiteSpace(x)));

        container.PaddingTop(8).Row(row =>
        {
            row.RelativeItem().Stack(s =>
            {
                s.Item().Text("Doklad byl vytvořen elektronicky a je platný bez podpisu a razítka.")
                    .FontSize(8).FontColor("#757575");
                var lines = new List<string>();
                if (!string.IsNullOrWhiteSpace(idLine)) lines.Add(idLine);
                // Adds the contact entries joined by " | " only when at least one exists.
                if (!string.IsNullOrWhiteSpace(contact.Count == 0 ? null : string.Join(" | ", contact))) lines.Add(string.Join(" | ", contact));
                lines.Add("Provozováno na nopCommerce · Generováno modulem Fendalia Invoice");
                // All collected lines are joined by " | " into one text element, so the identity,
                // contact and product parts wrap as a single paragraph.
                s.Item().Text(string.Join(" | ", lines))
                    .FontSize(8).FontColor("#757575");
            });

            // The counter box has a fixed 80-point width; the page numbers are filled in by
            // QuestPDF at render time.
            row.ConstantItem(80).AlignRight().Text(t =>
            {
                t.Span("Strana ").FontSize(8); t.CurrentPageNumber().FontSize(8); t.Span(" / ").FontSize(8); t.TotalPages().FontSize(8);
            });
        });
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Returns the value unchanged when it has visible text, otherwise the empty string, so null
    /// never reaches Text.
    /// </summary>
    private static string RequirePresentOrEmpty(string? v) => string.IsNullOrWhiteSpace(v) ? string.Empty : v!;
    /// <summary>
    /// The prefix is added only when the value has visible text, so a missing value leaves no
    /// dangling label.
    /// </summary>
    private static string RequirePresentLabelOrEmpty(string? v, string prefix) => string.IsNullOrWhiteSpace(v) ? string.Empty : prefix + v;

    private static void HeaderCell(TableCellDescriptor d, string text)
    {
        d.Cell().PaddingVertical(3).Text(text).SemiBold();
    }

    /// <summary>
    /// Adds two one-column items, so in a two-column grid each call produces exactly one
    /// label-value row.
    /// </summary>
    private static void RowField(GridDescriptor g, string label, string value)
    {
        g.Item(1).Text(label).SemiBold().FontColor("#757575");
        g.Item(1).Text(value);
    }

    /// <summary>
    /// Grey-backed header cell used only by the items table; the recap table uses HeaderCell
    /// instead.
    /// </summary>
    private static void ItemsHeaderCell(TableCellDescriptor h, string text)
    {
        h.Cell().Background("#eeeeee").PaddingVertical(5).PaddingHorizontal(3).Text(text).SemiBold();
    }

    /// <summary>Writes amount and currency side by side (amount left, currency right).</summary>
    internal static void MoneyCell(IContainer cell, decimal value, string currency, System.Globalization.CultureInfo ci, bool bold = false)
    {
        // Splits the formatted money string on ordinary spaces: "150,00 CZK" gives amount "150,00"
        // and currency "CZK", and every part before the last is rejoined with single spaces as the
        // amount.
        var parts = value.FormatMoney(currency, ci).Split(' ');
        var amount = string.Join(" ", parts.Take(parts.Length - 1));
        var curr = parts.LastOrDefault() ?? currency;

        // Both branches use the same layout, an amount right-aligned in the flexible part and the
        // currency in a fixed 22-point slot, and differ only in SemiBold.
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

    #endregion
}
