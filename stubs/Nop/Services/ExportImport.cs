// Stand-in for the shop host's product export: products as plain XML, in the working language
// and currency.
using System.Globalization;
using System.Xml.Linq;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Seo;

namespace Nop.Services.ExportImport;

public interface IExportManager
{
    Task<string> ExportProductsToXmlAsync(IList<Product> products);
}

public partial class ExportManager : IExportManager
{
    private readonly ILocalizationService _localizationService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly ICurrencyService _currencyService;
    private readonly IWorkContext _workContext;

    public ExportManager(ILocalizationService localizationService, IUrlRecordService urlRecordService, ICurrencyService currencyService,
        IWorkContext workContext)
    {
        _localizationService = localizationService;
        _urlRecordService = urlRecordService;
        _currencyService = currencyService;
        _workContext = workContext;
    }

    /// <summary>
    /// &lt;Products&gt; with one &lt;Product&gt; per product: texts in the working language, the price
    /// in the working currency.
    /// </summary>
    public virtual async Task<string> ExportProductsToXmlAsync(IList<Product> products)
    {
        var language = await _workContext.GetWorkingLanguageAsync();
        var currency = await _workContext.GetWorkingCurrencyAsync();
        var root = new XElement("Products");
        foreach (var product in products)
        {
            // This stub converts the price into the working currency and writes texts only in the
            // working language. The host's export writes each product's stored price and adds the
            // texts for every language.
            var price = currency == null ? product.Price : await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(product.Price, currency);
            root.Add(new XElement("Product",
                new XElement("ProductId", product.Id),
                new XElement("Name", await _localizationService.GetLocalizedAsync(product, p => p.Name, language?.Id)),
                new XElement("ShortDescription", await _localizationService.GetLocalizedAsync(product, p => p.ShortDescription, language?.Id)),
                new XElement("FullDescription", await _localizationService.GetLocalizedAsync(product, p => p.FullDescription, language?.Id)),
                new XElement("SeName", await _urlRecordService.GetSeNameAsync(product, language?.Id)),
                new XElement("Sku", product.Sku),
                new XElement("Gtin", product.Gtin),
                new XElement("Price", Math.Round(price, 2).ToString("0.00", CultureInfo.InvariantCulture))));
        }
        return root.ToString();
    }
}
