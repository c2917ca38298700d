/*
 * Creates invoice records for orders, assigns them sequential numbers and produces their PDFs.
 * CreateForOrderAsync returns any invoice the order already has. Otherwise it reserves a number
 * through ReserveNextNumberAsync, which reads and advances NextInvoiceNumber in the store settings
 * under a process-wide semaphore. It then copies supplier settings, the billing and shipping
 * addresses and the order totals into a new invoice, with one line per order item plus optional
 * shipping and payment-fee lines. The header row is inserted first, and the items follow with its
 * Id. PDFs are rendered on demand by UpdatePdfAsync through IInvoicePdfService and cached in
 * PdfBinary, which GetPdfAsync serves.
 */
using Fendalia.Nop.Utils.Helpers;
using Fendalia.Plugin.Widget.Invoice.Domain;
using Fendalia.Plugin.Widget.Invoice.Models.Enums;
using Fendalia.Plugin.Widget.Invoice.Services.Interfaces;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widget.Invoice.Services;

public class InvoiceService : IInvoiceService
{
    /// <summary>
    /// Holds invoice header rows only; item rows live in _itemRepo and are linked back through
    /// InvoiceId.
    /// </summary>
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
    /// <summary>
    /// Used only by UpdatePdfAsync to turn a loaded invoice and its items into PDF bytes.
    /// </summary>
    private readonly IInvoicePdfService _invoicePdfService;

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

    #region Queries

    public Task<InvoiceEntity> GetByIdAsync(int id)
        => _InvoiceEntityRepo.GetByIdAsync(id);

    /// <summary>
    /// The query runs synchronously and is wrapped in a completed task; the result is null when the
    /// order has no invoice.
    /// </summary>
    public Task<InvoiceEntity> GetByOrderIdAsync(int orderId)
        => Task.FromResult(_InvoiceEntityRepo.Table.FirstOrDefault(x => x.OrderId == orderId));

    public Task<bool> HasInvoiceEntityForOrderAsync(int orderId)
        => Task.FromResult(_InvoiceEntityRepo.Table.Any(x => x.OrderId == orderId));


    #endregion

    /// <summary>
    /// Resolves the Order behind the given orderId and delegates to CreateForOrderAsync.
    /// </summary>
    public async Task<InvoiceEntity> CreateForOrderIdAsync(int orderId, int? issuedByCustomerId = null, string issuedByName = null)
    {
        // A missing order becomes an ArgumentException; the issuer arguments pass through
        // unchanged.
        var order = await _orderService.GetOrderByIdAsync(orderId) ?? throw new ArgumentException($"Order {orderId} not found");
        return await CreateForOrderAsync(order, issuedByCustomerId, issuedByName);
    }

    /// <summary>
    /// Returns the series prefix of the given format mask, i.e. the date-substituted part before the number placeholder.
    /// Mirrors the substitution performed in ReserveNextNumberAsync.
    /// </summary>
    public string ExtractSeries(string mask, DateTime utcNow)
    {
        // A null mask falls back to the year followed by a four-digit zero-padded number, the same
        // default the other mask helpers use.
        mask ??= "{yyyy}{0:D4}";
        var prefix = mask
            .Replace("{yyyy}", utcNow.Year.ToString())
            .Replace("{MM}", utcNow.Month.ToString("D2"))
            .Replace("{dd}", utcNow.Day.ToString("D2"));
        // Everything from the first "{0" onward is the number placeholder. For example,
        // "FV{MM}-{0:D5}" in the third month gives the series "FV03-", and a mask without a
        // placeholder yields the whole substituted string.
        var numberIdx = prefix.IndexOf("{0", StringComparison.Ordinal);
        return numberIdx >= 0 ? prefix.Substring(0, numberIdx) : prefix;
    }

    public int ComputeNextNumberCandidate(string mask, int configuredNext, int storeScope)
    {
        var now = DateTime.UtcNow;
        var series = ExtractSeries(mask, now);

        // Matching on the substituted series means a mask that contains {yyyy} produces a new
        // series each year, so this search only sees numbers from the current period.
        var query = _InvoiceEntityRepo.Table.Where(i => i.DocumentSeries == series);
        // A storeScope of zero or less leaves the query across all stores.
        if (storeScope > 0)
            query = query.Where(i => i.StoreId == storeScope);

        // The cast to int? together with DefaultIfEmpty(0) makes an empty series give 0 instead of
        // throwing, so the first invoice in a series has maxExisting 0.
        var maxExisting = query.Select(i => (int?)i.DocumentNumber).DefaultIfEmpty(0).Max() ?? 0;
        // A configured value of 0 or less counts as 1. With a highest stored number of 57, the
        // candidate is max(1, 58) = 58; with configuredNext 100, it is 100.
        var candidate = Math.Max(configuredNext <= 0 ? 1 : configuredNext, maxExisting + 1);
        return candidate;
    }

    public string ComputeNextNumberPreview(string mask, int nextNumber)
    {
        var now = DateTime.UtcNow;
        mask ??= "{yyyy}{0:D4}";
        // string.Format puts nextNumber into the "{0...}" placeholder. Braces in the mask other
        // than the three date tokens and that placeholder make string.Format throw
        // FormatException.
        return string.Format(mask
            .Replace("{yyyy}", now.Year.ToString())
            .Replace("{MM}", now.Month.ToString("D2"))
            .Replace("{dd}", now.Day.ToString("D2")), nextNumber);
    }

    #region Command: create invoice for order

    public async Task<InvoiceEntity> CreateForOrderAsync(Order order, int? issuedByCustomerId = null, string issuedByName = null)
    {
        // Idempotence — if an invoice already exists for this order, return it.
        var existing = await _InvoiceEntityRepo.Table
            .FirstOrDefaultAsync(i => i.OrderId == order.Id);
        // An existing invoice is returned as it is: the issuer arguments are ignored and no number
        // is reserved.
        if (existing != null)
            return existing;

        // The order's own StoreId is preferred; the current store is used only when the order has
        // none. This store id drives both the numbering settings and the supplier snapshot.
        var storeId = order.StoreId > 0 ? order.StoreId : (await _storeContext.GetCurrentStoreAsync()).Id;
        // The settings counter is advanced here, before any of the lookups or inserts below run.
        var (series, number, display) = await ReserveNextNumberAsync(storeId);

        var nowUtc = DateTime.UtcNow;
        // Loaded separately from the copy inside ReserveNextNumberAsync; only the supplier fields
        // are read from it here.
        var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(storeId);

        var supplierCountry = await _countryService.GetCountryByIdAsync(settings.SupplierCountryId);
        var supplierCountryIso2 = supplierCountry?.TwoLetterIsoCode;

        var billing = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
        var shipping = order.ShippingAddressId.HasValue
            ? await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value)
            : null;

        // The order stores the tax display type as an int, so the enum is cast for the comparison.
        var pricesIncludeTax = order.CustomerTaxDisplayTypeId == (int)Nop.Core.Domain.Tax.TaxDisplayType.IncludingTax;

        // For example, a paid order with a total of 1000 and 200 refunded records 800; an unpaid
        // order records 0 whatever its total.
        var paidAmount = order.PaidDateUtc.HasValue ? order.OrderTotal - order.RefundedAmount : 0m;

        // The language may be null, in which case the culture below falls back to "cs-CZ".
        var language = await _languageService.GetLanguageByIdAsync(order.CustomerLanguageId);

        // VatCountryCode and PurchaserCountryCode both come from the billing country. The due date
        // is fixed at 14 days after issue. All Recipient fields are null when the order has no
        // shipping address.
        var invoice = new InvoiceEntity
        {
            StoreId = storeId,
            OrderId = order.Id,
            CustomerId = order.CustomerId,
            IssuedByCustomerId = issuedByCustomerId,
            IssuedBy = issuedByName ?? "System",

            LanguageCulture = language?.LanguageCulture ?? "cs-CZ",

            DocumentSeries = series,
            DocumentNumber = number,
            // CustomDocumentNumber stays null at create time
            CustomDocumentNumber = null,
            OrderNumber = order.CustomOrderNumber,
            VariableSymbol = order.CustomOrderNumber,

            // Symbols stay empty by default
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

            // Supplier snapshot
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

            // Purchaser snapshot (billing address)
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

            // Recipient snapshot (shipping address — may equal billing)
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

            // Billing summary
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

        // Items from order items + synthetic lines for shipping / payment fees (so invoice totals match the order)
        var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
        // One counter runs across product, shipping and fee lines, so the synthetic lines always
        // sort after the products when LoadItemsAsync orders by DisplayOrder.
        var displayOrder = 0;

        foreach (var oi in orderItems)
        {
            var product = await _productService.GetProductByIdAsync(oi.ProductId);
            // VAT is derived from the difference between the line's excluding and including
            // amounts, not from a stored rate.
            var priceExcl = oi.PriceExclTax;
            var priceIncl = oi.PriceInclTax;
            // A negative difference is clamped to zero, which also marks the line as VAT-exempt
            // below.
            var vatAmount = Math.Max(0m, priceIncl - priceExcl);
            var vatRate = 0m;
            // This guard prevents division by zero; an excluding price of zero or less leaves the
            // rate at 0.
            if (priceExcl > 0m)
            {
                // For example, 100 excluding and 121 including gives 21% and stays 21; 100 and
                // 120.9 gives 20.9, which snaps to 21.
                vatRate = (vatAmount / priceExcl) * 100m;
                vatRate = NormalizeVatRate(vatRate);
            }

            // InvoiceId starts at 0 because the header has no Id until it is inserted. When the
            // product lookup returns null, the name falls back to "Item #" plus the order item id.
            InvoiceItemEntity item = new()
            {
                InvoiceId = 0, // will be filled after insert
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
                Note = null
            };
            invoice.Items.Add(item);
        }

        // Shipping as synthetic line (skip if zero to avoid cluttering the invoice for free-shipping scenarios)
        var shippingExcl = order.OrderShippingExclTax;
        var shippingIncl = order.OrderShippingInclTax;
        // A line is added when either amount is non-zero, so free shipping adds no line.
        if (shippingExcl != 0m || shippingIncl != 0m)
        {
            var shippingVat = Math.Max(0m, shippingIncl - shippingExcl);
            // Uses the same rate derivation and snapping as the product lines, with 0 when the
            // excluding amount is not positive.
            var shippingRate = shippingExcl > 0m ? NormalizeVatRate((shippingVat / shippingExcl) * 100m) : 0m;

            invoice.Items.Add(new InvoiceItemEntity
            {
                InvoiceId = 0,
                OrderItemId = null,
                ProductId = null,
                Sku = "SHIPPING",
                ProductName = string.IsNullOrWhiteSpace(order.ShippingMethod) ? "Doprava" : $"Doprava – {order.ShippingMethod}",
                AttributeInfo = null,
                Unit = "služba",
                Quantity = 1m,
                IsVatExempt = shippingVat == 0m,

                UnitPriceExclVat = shippingExcl,
                UnitPriceInclVat = shippingIncl,
                PriceExclVat = shippingExcl,
                PriceInclVat = shippingIncl,
                DiscountExclVat = 0m,
                DiscountInclVat = 0m,

                TaxRatePercent = shippingRate,
                TaxAmount = shippingVat,

                DisplayOrder = displayOrder++,
                Note = null
            });
        }

        // Payment-method additional fee as synthetic line (if set)
        var feeExcl = order.PaymentMethodAdditionalFeeExclTax;
        var feeIncl = order.PaymentMethodAdditionalFeeInclTax;
        // Follows the same rule as shipping: no line is added unless one of the fee amounts is
        // non-zero.
        if (feeExcl != 0m || feeIncl != 0m)
        {
            var feeVat = Math.Max(0m, feeIncl - feeExcl);
            // Rate derivation matches the product and shipping lines.
            var feeRate = feeExcl > 0m ? NormalizeVatRate((feeVat / feeExcl) * 100m) : 0m;

            invoice.Items.Add(new InvoiceItemEntity
            {
                InvoiceId = 0,
                OrderItemId = null,
                ProductId = null,
                Sku = "PAYMENT-FEE",
                ProductName = "Poplatek za platbu",
                AttributeInfo = order.PaymentMethodSystemName,
                Unit = "služba",
                Quantity = 1m,
                IsVatExempt = feeVat == 0m,

                UnitPriceExclVat = feeExcl,
                UnitPriceInclVat = feeIncl,
                PriceExclVat = feeExcl,
                PriceInclVat = feeIncl,
                DiscountExclVat = 0m,
                DiscountInclVat = 0m,

                TaxRatePercent = feeRate,
                TaxAmount = feeVat,

                DisplayOrder = displayOrder++,
                Note = null
            });
        }

        // The header is inserted first so that invoice.Id is assigned; the item rows need it as
        // their foreign key.
        await _InvoiceEntityRepo.InsertAsync(invoice, true);

        // Persist items now that the parent row has an Id
        foreach (var it in invoice.Items)
            it.InvoiceId = invoice.Id;
        // The bulk insert is skipped when there are no lines, which happens for an order with no
        // items, no shipping and no fee.
        if (invoice.Items.Any())
            await _itemRepo.InsertAsync(invoice.Items.ToArray(), true);

        return invoice;
    }

    /// <summary>
    /// Atomically reserves the next sequential invoice number for the store.
    /// Returns the series, number and the fully rendered display string using the configured mask.
    /// </summary>
    public async Task<(string series, int number, string display)> ReserveNextNumberAsync(int storeId)
    {
        // The static semaphore serializes every reservation in this process, so two concurrent
        // calls cannot read the same NextInvoiceNumber and both save it.
        await _numberingLock.WaitAsync();

        try
        {
            var settings = await _settingService.LoadSettingAsync<InvoiceSettings>(storeId);
            var utcNow = DateTime.UtcNow;

            var mask = settings.InvoiceNumberFormatMask ?? "{yyyy}{0:D4}";

            var series = mask
                .Replace("{yyyy}", utcNow.Year.ToString())
                .Replace("{MM}", utcNow.Month.ToString("D2"))
                .Replace("{dd}", utcNow.Day.ToString("D2"));

            // A stored counter of zero or less becomes 1. Otherwise the stored value is used as it
            // is, without the comparison to existing invoices that ComputeNextNumberCandidate
            // makes.
            var number = settings.NextInvoiceNumber <= 0 ? 1 : settings.NextInvoiceNumber;
            // The raw mask is passed on, possibly null, and BuildDisplayNumber applies the same
            // default.
            var display = BuildDisplayNumber(settings.InvoiceNumberFormatMask, number, utcNow);

            // Saving number + 1 inside the lock keeps the read, the increment and the write
            // together.
            settings.NextInvoiceNumber = number + 1;
            await _settingService.SaveSettingAsync(settings, storeId);

            // Stripping the placeholder yields the same series ExtractSeries would return for this
            // mask and time. For example, "FV{MM}-{0:D5}" with number 42 in the third month gives
            // "FV03-" and "FV03-00042".
            return (StripNumberPlaceholder(series), number, display);
        }
        finally
        {
            // Releasing in finally means a failed settings load or save cannot leave the lock
            // held, which would block every later reservation.
            _numberingLock.Release();
        }
    }

    public string BuildDisplayNumber(string mask, int nextNumber, DateTime utcNow)
    {
        mask ??= "{yyyy}{0:D4}";
        var formatted = mask
            .Replace("{yyyy}", utcNow.Year.ToString())
            .Replace("{MM}", utcNow.Month.ToString("D2"))
            .Replace("{dd}", utcNow.Day.ToString("D2"));

        return string.Format(formatted, nextNumber);
    }

    #endregion

    public async Task<byte[]> GetPdfAsync(int InvoiceEntityId, bool regenerateIfMissing = true)
    {
        var inv = await _InvoiceEntityRepo.GetByIdAsync(InvoiceEntityId);
        if (inv == null)
            throw new ArgumentException($"InvoiceEntity {InvoiceEntityId} not found");

        // Cached bytes are returned without rendering; an empty array counts as missing.
        if (inv.PdfBinary != null && inv.PdfBinary.Length > 0)
            return inv.PdfBinary;

        // Returns an empty array, not null, when regeneration is turned off.
        if (!regenerateIfMissing)
            return Array.Empty<byte>();

        // Regenerate using plugin renderer with item list
        await UpdatePdfAsync(InvoiceEntityId);

        // The invoice is read again so the caller gets the bytes UpdatePdfAsync stored, or an
        // empty array if the row is gone.
        inv = await _InvoiceEntityRepo.GetByIdAsync(InvoiceEntityId);
        return inv?.PdfBinary ?? Array.Empty<byte>();
    }

    public async Task UpdatePdfAsync(int invoiceId)
    {
        // A missing invoice becomes an ArgumentException.
        InvoiceEntity inv = await _InvoiceEntityRepo.GetByIdAsync(invoiceId) ?? throw new ArgumentException($"Invoice {invoiceId} not found");

        // Ensure items are loaded for rendering
        inv.Items = await LoadItemsAsync(invoiceId);

        // The renderer receives the invoice with Items replaced by the stored lines, ordered by
        // DisplayOrder and then Id.
        var bytes = await _invoicePdfService.RenderAsync(inv);
        inv.PdfBinary = bytes;
        inv.PdfContentType = "application/pdf";
        // The name is set only when null. Invoices from CreateForOrderAsync already carry the
        // display-number name, so this branch joins series and number without padding, for example
        // "FV03-" and 42 give "FV03-42.pdf".
        inv.PdfFileName ??= $"{inv.DocumentSeries}{inv.DocumentNumber:D0}.pdf";
        // Only the header is written here; the items are not saved again.
        await _InvoiceEntityRepo.UpdateAsync(inv);
    }

    #region Helpers

    private async Task<string> GetCountryIso2Async(int? countryId)
    {
        // A null, zero or negative id returns null without a lookup, and an unknown id also yields
        // null through the null-conditional access.
        if (!countryId.HasValue || countryId.Value <= 0)
            return null;
        var c = await _countryService.GetCountryByIdAsync(countryId.Value);
        return c?.TwoLetterIsoCode;
    }

    private async Task<string> GetStateNameAsync(int? stateProvinceId)
    {
        if (!stateProvinceId.HasValue || stateProvinceId.Value <= 0)
            return null;
        var s = await _stateProvinceService.GetStateProvinceByIdAsync(stateProvinceId.Value);
        return s?.Name;
    }

    private async Task<IList<InvoiceItemEntity>> LoadItemsAsync(int invoiceId)
    {
        // The query runs synchronously through ToList; ThenBy Id breaks ties between lines that
        // share a DisplayOrder.
        return _itemRepo.Table
            .Where(i => i.InvoiceId == invoiceId)
            .OrderBy(i => i.DisplayOrder)
            .ThenBy(i => i.Id)
            .ToList();
    }

    /// <summary>
    /// Snap arbitrary VAT percentages into the common set: 0, 5, 10, 12, 14, 15, 17, 20, 21, 23.
    /// </summary>
    private static decimal NormalizeVatRate(decimal rate)
    {
        // Neighbouring candidates are at least 1 apart, so the ±0.25 windows never overlap and at
        // most one candidate can match.
        var candidates = new[] { 0m, 5m, 10m, 12m, 14m, 15m, 17m, 20m, 21m, 23m };
        foreach (var c in candidates)
        {
            if (Math.Abs(rate - c) <= 0.25m)
                return c;
        }
        // A rate outside every window is only rounded, for example 8.3333 becomes 8.33.
        return Math.Round(rate, 2, MidpointRounding.AwayFromZero);
    }

    #endregion

    /// <summary>
    /// The lock is static so that every scoped InvoiceService instance shares it; each scope
    /// creates its own instance.
    /// </summary>
    private static readonly SemaphoreSlim _numberingLock = new(1, 1);

    internal static string StripNumberPlaceholder(string s)
    {
        // Cuts the string at the first "{0", so ReserveNextNumberAsync returns only the
        // date-substituted prefix as the series.
        var idx = s.IndexOf("{0", StringComparison.Ordinal);
        return idx >= 0 ? s[..idx] : s;
    }
}
