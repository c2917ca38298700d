/*
 * Creates and stores invoices for orders, one per order. CreateForOrderAsync returns any invoice
 * already linked to the order. Otherwise it reserves a document number, copies supplier data from
 * the store's InvoiceSettings and buyer and recipient data from the billing and shipping
 * addresses, and builds rows from the order items plus optional shipping and payment-fee rows. The
 * invoice row is inserted before its items because each item needs the new invoice Id. A single
 * static semaphore shared by all instances serializes numbering, and PDFs are rendered on demand
 * and cached on the invoice row.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Domain;
using Fendalia.Plugin.Widget.Invoice.Core.Enums;
using Fendalia.Plugin.Widget.Invoice.Infrastructure.Settings;
using Fendalia.Plugin.Widget.Invoice.Services.Helpers;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Core.Domain.Common;
using Nop.Services.Common;
using Nop.Core.Domain.Directory;
using Nop.Services.Directory;
using Nop.Core.Domain.Localization;
using Nop.Services.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Data;

namespace Fendalia.Plugin.Widget.Invoice.Services.Implementations;

public class InvoiceService : IInvoiceService
{
    private readonly IRepository<InvoiceEntity> _InvoiceEntityRepo;
    private readonly IRepository<InvoiceItemEntity> _itemRepo;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IOrderService _orderService;
    private readonly ICountryService _countryService;
    private readonly IAddressService _addressService;
    private readonly IProductService _productService;
    private readonly IStateProvinceService _stateProvinceService;
    private readonly ILanguageService _languageService;
    private readonly IInvoicePdfService _invoicePdfService;
    /// <summary>
    /// The lock is static, so every InvoiceService instance in this process shares one lock around
    /// reading and advancing NextInvoiceNumber.
    /// </summary>
    private static readonly SemaphoreSlim _numberingLock = new(1, 1);

    public InvoiceService(
        IRepository<InvoiceEntity> invoiceRepo,
        IRepository<InvoiceItemEntity> itemRepo,
        ISettingService settingService,
        IStoreContext storeContext,
        IOrderService orderService,
        ICountryService countryService,
        IAddressService addressService,
        IProductService productService,
        IStateProvinceService stateProvinceService,
        ILanguageService languageService,
        IInvoicePdfService invoicePdfService)
    {
        _InvoiceEntityRepo = invoiceRepo;
        _itemRepo = itemRepo;
        _settingService = settingService;
        _storeContext = storeContext;
        _orderService = orderService;
        _countryService = countryService;
        _addressService = addressService;
        _productService = productService;
        _stateProvinceService = stateProvinceService;
        _languageService = languageService;
        _invoicePdfService = invoicePdfService;
    }

    #region InvoiceEntitys

    public Task<InvoiceEntity> GetByIdAsync(int id)
        => _InvoiceEntityRepo.GetByIdAsync(id);

    /// <summary>
    /// Returns the first invoice for the order, or null. The query runs synchronously and its
    /// result is wrapped in a completed task.
    /// </summary>
    public Task<InvoiceEntity> GetByOrderIdAsync(int orderId)
        => Task.FromResult(_InvoiceEntityRepo.Table.FirstOrDefault(x => x.OrderId == orderId));

    public Task<bool> HasInvoiceEntityForOrderAsync(int orderId)
        => Task.FromResult(_InvoiceEntityRepo.Table.Any(x => x.OrderId == orderId));

    /// <summary>
    /// Throws ArgumentException when the order does not exist. Otherwise it behaves exactly like
    /// CreateForOrderAsync, including returning an invoice that already exists.
    /// </summary>
    public async Task<InvoiceEntity> CreateForOrderIdAsync(int orderId, int? issuedByCustomerId = null, string issuedByName = null)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId)
            ?? throw new ArgumentException($"Order {orderId} not found");
        return await CreateForOrderAsync(order, issuedByCustomerId, issuedByName);
    }

    // ── Numbering preview (for the admin UI, no DB write) ──────────────────

    /// <summary>
    /// Returns the partition key the next document would land in — useful for
    /// pre-rendering hints in the settings page.
    /// </summary>
    public string ExtractSeries(string mask, DateTime utcNow)
    {
        // A null mask falls back to the year followed by a 4-digit zero-padded counter.
        mask ??= "{yyyy}{0:D4}";
        var series = mask
            .Replace("{yyyy}", utcNow.Year.ToString())
            .Replace("{MM}", utcNow.Month.ToString("D2"))
            .Replace("{dd}", utcNow.Day.ToString("D2"));
        // The series is everything before the counter placeholder: "FA{yyyy}{0:D4}" expands to
        // "FA", the year and "{0:D4}", and the series is "FA" plus the year. A mask without "{0"
        // returns the whole date-expanded string.
        var brace = series.IndexOf("{0", StringComparison.Ordinal);
        return brace >= 0 ? series[..brace] : series;
    }

    /// <summary>
    /// Computes the number that would be next allocated given the current DB
    /// state, without actually incrementing the sequence. Race-prone but useful
    /// for previews.
    /// </summary>
    public int ComputeNextNumberCandidate(string mask, int configuredNext, int storeScope)
    {
        var now = DateTime.UtcNow;
        var series = ExtractSeries(mask, now);
        // Only invoices in the series for the current date are considered, and a storeScope of 0
        // or less counts invoices from all stores.
        var query = _InvoiceEntityRepo.Table.Where(i => i.DocumentSeries == series);
        if (storeScope > 0)
            query = query.Where(i => i.StoreId == storeScope);
        // The cast to int? together with DefaultIfEmpty(0) makes the result 0 when the series has
        // no invoices yet, instead of failing on an empty sequence.
        var maxAssigned = query.Select(i => (int?)i.DocumentNumber).DefaultIfEmpty(0).Max().GetValueOrDefault();
        // For example, configuredNext 5 with highest stored number 12 gives 13. Configured 20 with
        // highest 12 gives 20. Configured 0 with an empty series gives 1.
        return Math.Max(configuredNext <= 0 ? 1 : configuredNext, maxAssigned + 1);
    }

    public string ComputeNextNumberPreview(string mask, int nextNumber)
    {
        var utcNow = DateTime.UtcNow;
        mask ??= "{yyyy}{0:D4}";
        var maskWithDates = mask
            .Replace("{yyyy}", utcNow.Year.ToString())
            .Replace("{MM}", utcNow.Month.ToString("D2"))
            .Replace("{dd}", utcNow.Day.ToString("D2"));
        // The number fills the counter placeholder, so "FA{yyyy}{0:D4}" with 42 gives "FA", the
        // year and "0042".
        return string.Format(maskWithDates, nextNumber);
    }

    #endregion

    #region CreateForOrder

    public async Task<InvoiceEntity> CreateForOrderAsync(Order order, int? issuedByCustomerId = null, string issuedByName = null)
    {
        // The call is idempotent per order: a repeated call returns the stored invoice without
        // reserving another number or rebuilding items.
        var existing = await _InvoiceEntityRepo.Table.FirstOrDefaultAsync(i => i.OrderId == order.Id);
        if (existing != null)
            return existing;

        // An order without a store id uses the current store, and this id selects both the
        // numbering settings and the supplier details.
        var storeId = order.StoreId > 0 ? order.StoreId : (await _storeContext.GetCurrentStoreAsync()).Id;
        var (series, number, display) = await ReserveNextNumberAsync(storeId);
        var nowUtc = DateTime.UtcNow;
        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(storeId);
        var supplierCountryEntity = await _countryService.GetCountryByIdAsync(settings.SupplierCountryId);
        // This is null when the configured supplier country id does not resolve to a country.
        var supplierCountryIso2 = supplierCountryEntity?.TwoLetterIsoCode;

        var billing = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
        Address shipping = order.ShippingAddressId.HasValue
            ? await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value)
            : null;

        // This only records which price display the customer used; both the VAT-inclusive and
        // VAT-exclusive totals are stored either way.
        var pricesIncludeTax = order.CustomerTaxDisplayTypeId == (int)TaxDisplayType.IncludingTax;
        // Unpaid orders get 0, and paid orders are counted net of refunds: a total of 1000 with
        // 200 refunded gives 800.
        var paidAmount = order.PaidDateUtc.HasValue ? order.OrderTotal - order.RefundedAmount : 0m;

        // When the customer language cannot be found, the invoice culture falls back to cs-CZ
        // below.
        var orderLang = await _languageService.GetLanguageByIdAsync(order.CustomerLanguageId);
        // The due date is always 14 days after issue, the VAT regime is always Domestic, and the
        // variable symbol reuses the custom order number. Supplier fields are copied from the
        // current settings onto the row, so later settings changes do not alter this invoice.
        var invoice = new InvoiceEntity
        {
            StoreId = storeId,
            OrderId = order.Id,
            CustomerId = order.CustomerId,
            IssuedByCustomerId = issuedByCustomerId,
            IssuedBy = issuedByName ?? "System",
            LanguageCulture = orderLang?.LanguageCulture ?? "cs-CZ",
            DocumentSeries = series,
            DocumentNumber = number,
            CustomDocumentNumber = display,
            OrderNumber = order.CustomOrderNumber,
            VariableSymbol = order.CustomOrderNumber,
            ConstantSymbol = null,
            SpecificSymbol = null,
            VatCountryCode = await GetCountryIso2Async(billing?.CountryId),
            VatRegimeId = VatRegime.Domestic,
            CurrencyCode = order.CustomerCurrencyCode,
            CurrencyRate = order.CurrencyRate,
            IssueDateUtc = nowUtc,
            DueDateUtc = nowUtc.AddDays(14),
            VatEffectiveDateUtc = nowUtc,
            DeliveryDateUtc = null,

            // Supplier
            SupplierIsVatPayer = settings.SupplierIsVatPayer,
            SupplierCompany = settings.SupplierCompanyName,
            SupplierFirstName = settings.SupplierFirstName,
            SupplierLastName = settings.SupplierLastName,
            SupplierIco = settings.SupplierTaxId,
            SupplierVatNumber = settings.SupplierVatId,
            SupplierStreetAddress1 = settings.SupplierStreetAddress,
            SupplierCity = settings.SupplierCity,
            SupplierZipPostalCode = settings.SupplierZipPostalCode,
            SupplierCountryCode = supplierCountryIso2,
            SupplierEmail = settings.SupplierEmail,
            SupplierPhoneNumber = settings.SupplierPhone,
            SupplierWeb = settings.SupplierWeb,
            SupplierBankAccount = settings.SupplierBankAccount,

            // Purchaser (odběratel = billing)
            PurchaserCompany = billing?.Company,
            PurchaserFirstName = billing?.FirstName,
            PurchaserLastName = billing?.LastName,
            PurchaserIco = null,
            PurchaserVatNumber = order.VatNumber,
            PurchaserEmail = billing?.Email,
            PurchaserPhoneNumber = billing?.PhoneNumber,
            PurchaserStreetAddress1 = billing?.Address1,
            PurchaserCity = billing?.City,
            PurchaserZipPostalCode = billing?.ZipPostalCode,
            PurchaserCountryCode = await GetCountryIso2Async(billing?.CountryId),
            PurchaserStateProvince = await GetStateNameAsync(billing?.StateProvinceId),

            // Recipient (příjemce = shipping)
            RecipientCompany = shipping?.Company,
            RecipientFirstName = shipping?.FirstName,
            RecipientLastName = shipping?.LastName,
            RecipientEmail = shipping?.Email,
            RecipientPhoneNumber = shipping?.PhoneNumber,
            RecipientStreetAddress1 = shipping?.Address1,
            RecipientCity = shipping?.City,
            RecipientZipPostalCode = shipping?.ZipPostalCode,
            RecipientCountryCode = await GetCountryIso2Async(shipping?.CountryId),
            RecipientStateProvince = await GetStateNameAsync(shipping?.StateProvinceId),

            PaymentMethod = order.PaymentMethodSystemName,
            ShippingMethod = order.ShippingMethod,
            PricesIncludeTax = pricesIncludeTax,
            TotalIncludingVat = order.OrderTotal,
            TaxTotal = order.OrderTax,
            TotalExcludingVat = order.OrderTotal - order.OrderTax,

            PaidAmount = paidAmount,
            PaidDateUtc = order.PaidDateUtc,

            DocumentStatusId = InvoiceDocumentStatus.Issued,
            SentDateUtc = null,
            DownloadedDateUtc = null,

            PdfBinary = null,
            PdfFileName = display + ".pdf",
            PdfContentType = "application/pdf",
        };

        // ── Doplnit řádky z OrderItems ─────────────────────
        var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
        // One counter runs across product, shipping and payment rows, so DisplayOrder follows the
        // order in which rows are added.
        var displayOrder = 0;
        foreach (var oi in orderItems)
        {
            // A missing product leaves Sku null and names the row "Item #" plus the order item id.
            var product = await _productService.GetProductByIdAsync(oi.ProductId);

            var priceExcl = oi.PriceExclTax;
            var priceIncl = oi.PriceInclTax;
            // Negative differences are clamped to 0, and a zero VAT amount also marks the row as
            // VAT-exempt.
            var vatAmount = Math.Max(0m, priceIncl - priceExcl);
            var vatRate = 0m;
            // Zero-priced lines keep a rate of 0, which avoids dividing by zero.
            if (priceExcl > 0)
            {
                // The rate comes from the line totals: excl 100 and incl 121 give 21%, and
                // rounding noise such as 20.98 is snapped to 21.
                vatRate = (vatAmount / priceExcl) * 100m;
                vatRate = NormalizeVatRate(vatRate);
            }

            // InvoiceId 0 is a placeholder that is overwritten after the invoice insert assigns
            // the real Id.
            var item = new InvoiceItemEntity
            {
                InvoiceId = 0,
                OrderItemId = oi.Id,
                ProductId = oi.ProductId,
                Sku = product?.Sku,
                ProductName = product?.Name ?? $"Item #{oi.Id}",
                AttributeInfo = oi.AttributeDescription,
                Unit = "ks",
                Quantity = oi.Quantity,
                IsVatExempt = vatAmount == 0m,

                UnitPriceExclVat = oi.UnitPriceExclTax,
                UnitPriceInclVat = oi.UnitPriceInclTax,
                PriceExclVat = priceExcl,
                PriceInclVat = priceIncl,
                DiscountExclVat = oi.DiscountAmountExclTax,
                DiscountInclVat = oi.DiscountAmountInclTax,
                TaxRatePercent = vatRate,
                TaxAmount = vatAmount,
                DisplayOrder = displayOrder++,
                Note = null,
            };
            invoice.Items.Add(item);
        }

        // ── Doplnit řádek za dopravu (pokud je) ───────────
        var shipExcl = order.OrderShippingExclTax;
        var shipIncl = order.OrderShippingInclTax;
        // A row is added when either shipping amount is non-zero, so free shipping produces no
        // row.
        if (shipExcl != 0m || shipIncl != 0m)
        {
            var shipVat = Math.Max(0m, shipIncl - shipExcl);
            // This uses the same rate derivation as product rows. When excl is 0 and incl is 10,
            // the rate stays 0 while TaxAmount is 10 and the row is not exempt.
            var shipRate = shipExcl > 0 ? NormalizeVatRate((shipVat / shipExcl) * 100m) : 0m;
            invoice.Items.Add(new InvoiceItemEntity
            {
                InvoiceId = 0,
                OrderItemId = null,
                ProductId = null,
                Sku = "SHIPPING",
                ProductName = string.IsNullOrWhiteSpace(order.ShippingMethod) ? "Doprava" : "Doprava – " + order.ShippingMethod,
                AttributeInfo = null,
                Unit = "služba",
                Quantity = 1,
                IsVatExempt = shipVat == 0m,
                UnitPriceExclVat = shipExcl,
                UnitPriceInclVat = shipIncl,
                PriceExclVat = shipExcl,
                PriceInclVat = shipIncl,
                DiscountExclVat = 0m,
                DiscountInclVat = 0m,
                TaxRatePercent = shipRate,
                TaxAmount = shipVat,
                DisplayOrder = displayOrder++,
                Note = null,
            });
        }

        // ── Doplnit řádek za platbu (pokud je) ────────────
        var payExcl = order.PaymentMethodAdditionalFeeExclTax;
        var payIncl = order.PaymentMethodAdditionalFeeInclTax;
        // The payment-fee row follows the shipping-row rules, and the payment method's system name
        // goes into AttributeInfo.
        if (payExcl != 0m || payIncl != 0m)
        {
            var payVat = Math.Max(0m, payIncl - payExcl);
            var payRate = payExcl > 0 ? NormalizeVatRate((payVat / payExcl) * 100m) : 0m;
            invoice.Items.Add(new InvoiceItemEntity
            {
                InvoiceId = 0,
                OrderItemId = null,
                ProductId = null,
                Sku = "PAYMENT-FEE",
                ProductName = "Poplatek za platbu",
                AttributeInfo = order.PaymentMethodSystemName,
                Unit = "služba",
                Quantity = 1,
                IsVatExempt = payVat == 0m,
                UnitPriceExclVat = payExcl,
                UnitPriceInclVat = payIncl,
                PriceExclVat = payExcl,
                PriceInclVat = payIncl,
                DiscountExclVat = 0m,
                DiscountInclVat = 0m,
                TaxRatePercent = payRate,
                TaxAmount = payVat,
                DisplayOrder = displayOrder++,
                Note = null,
            });
        }

        // The invoice must be inserted first because the loop below reads invoice.Id from it to
        // link each item.
        await _InvoiceEntityRepo.InsertAsync(invoice);

        foreach (var item in invoice.Items)
            item.InvoiceId = invoice.Id;

        // The batch insert is skipped when the order has no items, shipping or fee rows.
        if (invoice.Items.Any())
            await _itemRepo.InsertAsync(invoice.Items.ToArray());

        return invoice;
    }

    #endregion

    #region Invoice number helpers

    /// <summary>
    /// Atomicky vyzvedne další dostupné číslo řady z <see cref="InvoiceSettings"/>,
    /// zvýší NextInvoiceNumber pro následující volání a zapíše
    /// jen toto číslo zpět do DB.
    /// </summary>
    public async Task<(string Series, int Number, string Display)> ReserveNextNumberAsync(int storeId)
    {
        // The lock is held across loading, incrementing and saving, so two concurrent callers in
        // this process cannot read the same NextInvoiceNumber.
        await _numberingLock.WaitAsync();
        try
        {
            var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(storeId);
            var now = DateTime.UtcNow;
            // Date tokens are expanded using the reservation time. The counter placeholder stays
            // in the string and is cut off by TrimToSeries on return.
            var series = (settings.InvoiceNumberFormatMask ?? "{yyyy}{0:D4}")
                .Replace("{yyyy}", now.Year.ToString())
                .Replace("{MM}", now.Month.ToString("D2"))
                .Replace("{dd}", now.Day.ToString("D2"));
            // A zero or negative configured value starts the sequence at 1.
            var number = settings.NextInvoiceNumber <= 0 ? 1 : settings.NextInvoiceNumber;
            // Series and display share the same timestamp, so both show the same year even at a
            // year boundary.
            var display = BuildDisplayNumber(settings.InvoiceNumberFormatMask, number, now);

            // Persisting number + 1 before returning means a reserved number is used up even if
            // creating the invoice fails afterwards.
            // Only the number is written, where it was read from (the store's own value or the
            // shared one), so the other settings keep following the configure page.
            settings.NextInvoiceNumber = number + 1;
            // For example, store 3 with no value of its own reads the shared value, so the shared
            // value under store 0 is advanced and every store without its own value continues from
            // it.
            var numberStoreId = await _settingService.SettingExistsAsync(settings, x => x.NextInvoiceNumber, storeId) ? storeId : 0;
            await _settingService.SaveSettingAsync(settings, x => x.NextInvoiceNumber, numberStoreId);

            // For mask "FA{yyyy}{0:D4}" and number 42, this returns "FA" plus the year, 42, and
            // "FA" plus the year plus "0042".
            return (TrimToSeries(series), number, display);
        }
        finally
        {
            _numberingLock.Release();
        }
    }

    /// <summary>
    /// Sestaví lidsky čitelné číslo dokladu z formatačního patternu, např.:
    /// "FA{yyyy}{0:D4}" + 42 → "FA20260042". Pouze pomáhá pro display; ukládaný
    /// <see cref="InvoiceEntity.DocumentSeries"/> + <see cref="InvoiceEntity.DocumentNumber"/> jsou prvotní zdroj pravdy.
    /// </summary>
    public string BuildDisplayNumber(string? mask, int nextNumber, DateTime utcNow)
    {
        mask ??= "{yyyy}{0:D4}";
        var maskWithDates = mask
            .Replace("{yyyy}", utcNow.Year.ToString())
            .Replace("{MM}", utcNow.Month.ToString("D2"))
            .Replace("{dd}", utcNow.Day.ToString("D2"));
        // A brace token other than the date tokens and a numeric placeholder makes string.Format
        // throw FormatException.
        return string.Format(maskWithDates, nextNumber);
    }

    #endregion

    #region InvoiceEntity & PDF

    public async Task<byte[]> GetPdfAsync(int InvoiceEntityId, bool regenerateIfMissing = true)
    {
        var doc = await _InvoiceEntityRepo.GetByIdAsync(InvoiceEntityId);
        if (doc == null)
            throw new ArgumentException($"InvoiceEntity {InvoiceEntityId} not found");

        // A stored non-empty PDF is returned as it is, even if the invoice data changed after it
        // was rendered.
        if (doc.PdfBinary is { Length: > 0 } stored)
            return stored;

        // With regeneration turned off, a missing PDF gives an empty array instead of an
        // exception.
        if (!regenerateIfMissing)
            return Array.Empty<byte>();

        await UpdatePdfAsync(InvoiceEntityId);
        // The invoice is read again to pick up the bytes that UpdatePdfAsync just saved; a row
        // deleted in between gives an empty array.
        doc = await _InvoiceEntityRepo.GetByIdAsync(InvoiceEntityId);
        return doc?.PdfBinary ?? Array.Empty<byte>();
    }

    public async Task UpdatePdfAsync(int invoiceId)
    {
        var inv = await _InvoiceEntityRepo.GetByIdAsync(invoiceId)
            ?? throw new ArgumentException($"Invoice {invoiceId} not found");
        // Items are not loaded with the invoice row, so they are fetched in display order before
        // rendering.
        inv.Items = await LoadItemsAsync(invoiceId);
        var pdf = await _invoicePdfService.RenderAsync(inv);
        inv.PdfBinary = pdf;
        inv.PdfContentType = "application/pdf";
        // This only fills a missing file name, since invoices from CreateForOrderAsync already
        // have the display number plus ".pdf". D0 prints the number unpadded, so series "FA2030"
        // and 42 give "FA203042.pdf".
        inv.PdfFileName ??= $"{inv.DocumentSeries}{inv.DocumentNumber:D0}.pdf";
        await _InvoiceEntityRepo.UpdateAsync(inv);
    }

    #endregion

    #region Helpers

    private async Task<string> GetCountryIso2Async(int? countryId)
    {
        // A null or non-positive id returns null without a lookup, and an unknown id also ends as
        // null.
        if (!countryId.HasValue || countryId.Value <= 0) return null;
        var c = await _countryService.GetCountryByIdAsync(countryId.Value);
        return c?.TwoLetterIsoCode;
    }

    private async Task<string> GetStateNameAsync(int? stateProvinceId)
    {
        if (!stateProvinceId.HasValue || stateProvinceId.Value <= 0) return null;
        var sp = await _stateProvinceService.GetStateProvinceByIdAsync(stateProvinceId.Value);
        // Returns the full state name, and null for a missing or unknown id.
        return sp?.Name;
    }

    /// <summary>
    /// Rows with equal DisplayOrder are ordered by Id, so the row order in the PDF is stable.
    /// </summary>
    private async Task<IList<InvoiceItemEntity>> LoadItemsAsync(int invoiceId)
        => _itemRepo.Table.Where(i => i.InvoiceId == invoiceId).OrderBy(i => i.DisplayOrder).ThenBy(i => i.Id).ToList();

    /// <summary>
    /// Normalizuje zúčtovanou sazbu DPH na jednu z hodnot: 0, 5, 10, 12, 14, 15, 17, 20, 21, 23.
    /// Jinak zaokrouhlí na 2 desetinná místa.
    /// </summary>
    private static decimal NormalizeVatRate(decimal rate)
    {
        var civilized = new[] { 0m, 5m, 10m, 12m, 14m, 15m, 17m, 20m, 21m, 23m };
        foreach (var c in civilized)
        {
            // The first listed rate within 0.25 points wins: 20.98 becomes 21, 14.75 becomes 15,
            // and 12.2 becomes 12. Listed rates are at least 1 apart, so at most one can match.
            if (Math.Abs(rate - c) <= 0.25m)
                return c;
        }
        // Other rates are rounded to 2 decimals away from zero, so 8.125 becomes 8.13 and 7.3333
        // becomes 7.33.
        return Math.Round(rate, 2, MidpointRounding.AwayFromZero);
    }

    internal static string TrimToSeries(string s)
    {
        // Applies the same cut-at-counter rule as ExtractSeries to an already date-expanded mask;
        // a string without "{0" is returned whole.
        var brace = s.IndexOf("{0", StringComparison.Ordinal);
        return brace >= 0 ? s[..brace] : s;
    }

    #endregion
}
