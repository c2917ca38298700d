using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Xsl;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Core.Domain;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.ExportImport;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Implementations;

public class XmlFeedExportService : IXmlFeedExportService
{
    private readonly IExportManager _exportManager;
    private readonly IProductService _productService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly ILanguageService _languageService;
    private readonly ICurrencyService _currencyService;
    private readonly IStoreMappingService _storeMappingService;

    public XmlFeedExportService(
        IExportManager exportManager,
        IProductService productService,
        IStoreContext storeContext,
        IWorkContext workContext,
        ILanguageService languageService,
        ICurrencyService currencyService,
        IStoreMappingService storeMappingService)
    {
        _exportManager = exportManager;
        _productService = productService;
        _storeContext = storeContext;
        _workContext = workContext;
        _languageService = languageService;
        _currencyService = currencyService;
        _storeMappingService = storeMappingService;
    }

    /// <summary>
    /// Hlavní metoda pro generování XML feedu.
    /// </summary>
    public async Task<string> GenerateFeedAsync(XMLFeed feed)
    {
        // Builds the catalogue XML for one feed under the feed's own language and currency,
        // optionally reshaped by its stored stylesheet. The caller's working language and currency
        // are put back before returning, even when generation throws.
        ArgumentNullException.ThrowIfNull(feed);

        //1. Zachovej původní kontext uživatele a nastav kontext z feedu
        var originalLanguage = await _workContext.GetWorkingLanguageAsync();
        var originalCurrency = await _workContext.GetWorkingCurrencyAsync();
        try
        {
            // A LanguageId of zero or less keeps the caller's language. An id that resolves to
            // nothing leaves the working language unchanged rather than failing.
            global::Nop.Core.Domain.Localization.Language? feedLanguage = feed.LanguageId > 0 ? await _languageService.GetLanguageByIdAsync(feed.LanguageId) : originalLanguage;
            if (feedLanguage is not null)
            {
                await _workContext.SetWorkingLanguageAsync(feedLanguage);
            }

            // Same rule as the language: zero or less keeps the caller's currency, and an unknown
            // id is skipped.
            global::Nop.Core.Domain.Directory.Currency? feedCurrency = feed.CurrencyId > 0 ? await _currencyService.GetCurrencyByIdAsync(feed.CurrencyId) : originalCurrency;
            if (feedCurrency is not null)
            {
                await _workContext.SetWorkingCurrencyAsync(feedCurrency);
            }

            //2. Zjistíme, k jakým všem obchodům je tento feed přiřazen
            List<int> allowedStoreIds = feed.LimitedToStores
                ? [.. (await _storeMappingService.GetStoreMappingsAsync(feed)).Select(sm => sm.StoreId)]
                : [];

            //3. Dotazujeme se na všechny skladové položky pro konkrétní vyjmenované e-shopy v mapování
            List<Product> products = [];

            // An empty list means either the feed is not limited to stores or it is limited but
            // has no mappings. Both cases fall through to the unfiltered search over all products.
            if (allowedStoreIds.Any())
            {
                foreach (int storeId in allowedStoreIds)
                {
                    // int.MaxValue as page size loads every matching product in one page, so
                    // memory grows with catalogue size.
                    IPagedList<Product> pagedProductsStore = await _productService.SearchProductsAsync(
                        pageIndex: 0,
                        pageSize: int.MaxValue,
                        storeId: storeId);

                    // A product mapped to several of these stores is added once per store. The
                    // grouping below keeps only the first instance of each Id.
                    products.AddRange(pagedProductsStore);
                }
            }
            else
            {
                IPagedList<Product> pagedProducts = await _productService.SearchProductsAsync(
                    pageIndex: 0,
                    pageSize: int.MaxValue);

                products.AddRange(pagedProducts);
            }

            // Odstranění potenciálních duplicit, pokud by produkt spadal do více skupin obchodů
            products = [.. products.GroupBy(p => p.Id).Select(g => g.First())];

            //6. Vygenerovat samotný XML strom.
            string xmlData = await _exportManager.ExportProductsToXmlAsync(products);

            // Pokud jsou v CMS poskládána specifická XSLT pravidla, projedeme je
            if (!string.IsNullOrWhiteSpace(feed.XsltTransformation))
            {
                // The stylesheet only runs on a non-blank value, which matches the guard inside
                // ApplyXslt. Malformed XSLT throws out of this method, and the finally block still
                // restores the context.
                xmlData = ApplyXslt(xmlData, feed.XsltTransformation);
            }

            return xmlData;
        }
        finally
        {
            // 5. Vždy vrátit původní kontext uživateli, aby neovlivnilo session
            if (originalLanguage is not null)
            {
                // Restores the context, because the working language and currency belong to the
                // current request and would otherwise leak into the rest of it.
                await _workContext.SetWorkingLanguageAsync(originalLanguage);
            }
            if (originalCurrency is not null)
            {
                await _workContext.SetWorkingCurrencyAsync(originalCurrency);
            }
        }
    }


    /// <summary>
    /// Aplikuje zadanou XSLT transformaci na data v XML formátu stringu.
    /// </summary>
    private static string ApplyXslt(string sourceXml, string xsltContent)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sourceXml);
        ArgumentException.ThrowIfNullOrWhiteSpace(xsltContent);

        var transform = new XslCompiledTransform();

        using (var xsltReader = XmlReader.Create(new StringReader(xsltContent)))
        {
            // Load compiles the stylesheet on every call; nothing is cached between feeds.
            transform.Load(xsltReader);

            using var sourceReader = XmlReader.Create(new StringReader(sourceXml));
            using var stream = new MemoryStream();
            // The stylesheet's own output settings (method, indent, encoding) shape the result
            // string.
            using var writer = XmlWriter.Create(stream, transform.OutputSettings);

            transform.Transform(sourceReader, writer);

            // The string comes back only after the using declarations above dispose at the end of
            // this block. At that point the XmlWriter has already been flushed into the stream
            // by the completed Transform; it is read in the encoding its declaration names.
            return transform.OutputSettings!.Encoding.GetString(stream.ToArray());
        }
    }
}
