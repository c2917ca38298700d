/*
 * Imports products from a Shoptet XML export into nopCommerce. The whole stream is read into a
 * string, reshaped by the plugin's import.xslt through the XML transform service, and then walked
 * one Product element at a time. Each product is matched by SKU: an existing product is updated,
 * and otherwise a new simple product is inserted. In both cases its URL slug is refreshed and it
 * is linked to existing categories whose names match the last segment of its category paths. A
 * failure on one product is logged and the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Hosting;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Logging;
using Nop.Services.Seo;
using Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Implementations
{
    /// <summary>
    /// Služba pro importování produktů do Nopu ze Shoptet XML.
    /// </summary>
    public class ShoptetProductImportService : IShoptetProductImportService
    {
        private readonly IWebHostEnvironment _hostingEnvironment;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly ILogger _logger;
        private readonly IXmlTransformService _xmlTransformService;
        private readonly IUrlRecordHelperService _urlRecordHelperService;

        public ShoptetProductImportService(
            IWebHostEnvironment hostingEnvironment,
            IProductService productService,
            ICategoryService categoryService,
            ILogger logger,
            IXmlTransformService xmlTransformService,
            IUrlRecordHelperService urlRecordHelperService)
        {
            _hostingEnvironment = hostingEnvironment;
            _productService = productService;
            _categoryService = categoryService;
            _logger = logger;
            _xmlTransformService = xmlTransformService;
            _urlRecordHelperService = urlRecordHelperService;
        }

        /// <summary>
        /// Importuje produkty z XML souboru ve formátu Shoptet.
        /// </summary>
        /// <param name="xmlStream">Stream XML souboru s produkty.</param>
        /// <returns>Tuple s počtem vytvořených a aktualizovaných produktů.</returns>
        public async Task<(int inserted, int updated)> ImportProductsAsync(Stream xmlStream)
        {
            // Disposing the reader also disposes the caller's stream, which is read to the end
            // here before any transformation.
            using var reader = new StreamReader(xmlStream);
            var xmlContent = await reader.ReadToEndAsync();

            var xsltPath = Path.Combine(
                _hostingEnvironment.ContentRootPath,
                "Plugins",
                "Fendalia.Plugin.Misc.ImportShoptet",
                "Content",
                "import.xslt");

            // This check runs before any product is handled, so a missing stylesheet fails the
            // whole import with an exception instead of being logged per product.
            if (!File.Exists(xsltPath))
                throw new FileNotFoundException($"import.xslt not found in: {xsltPath}");

            await _logger.InformationAsync($"Using XSLT path: {xsltPath}");

            var transformedXml = _xmlTransformService.TransformXml(xmlContent, xsltPath);
            var xdoc = XDocument.Parse(transformedXml);

            var createdCount = 0;
            var updatedCount = 0;
            // Categories are loaded once, hidden ones included, so matching each product needs no
            // further database calls.
            var allCategories = (await _categoryService.GetAllCategoriesAsync(showHidden: true)).ToList();

            // Descendants finds Product elements at any depth of the transformed document.
            foreach (var e in xdoc.Descendants("Product"))
            {
                try
                {
                    var name = (string)e.Element("Name") ?? "";
                    var sku = (string)e.Element("Sku") ?? "";
                    // A missing or unparsable price, such as "abc", becomes 0 instead of failing
                    // the product. The invariant culture reads a dot as the decimal separator.
                    var price = decimal.TryParse((string)e.Element("Price"), NumberStyles.Number, CultureInfo.InvariantCulture, out var p) ? p : 0m;

                    // The SKU is the only key used to find existing products, so entries without
                    // one are skipped and not counted.
                    if (string.IsNullOrEmpty(sku))
                        continue;

                    // Only the last segment of each path is kept: "Clothing > Men > Shirts" yields
                    // "Shirts". Empty names are dropped, and a missing Categories element gives an
                    // empty list.
                    var categoryNames = e.Element("Categories")?
                        .Elements("Category")
                        .Select(c => (string)c.Element("Name"))
                        .Where(n => !string.IsNullOrEmpty(n))
                        .Select(n => n!.Split('>').Last().Trim())
                        .ToList() ?? new List<string>();

                    // Names are compared case-insensitively. If several categories share a
                    // matching name, all of them are linked.
                    var matchingCategories = allCategories
                        .Where(c => categoryNames.Any(n => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase)))
                        .ToList();

                    // A found product keeps its SKU and product type; only its name, price,
                    // visibility and timestamps are rewritten.
                    var existingProduct = await _productService.GetProductBySkuAsync(sku);
                    Product product;
                    if (existingProduct != null)
                    {
                        FillProductProps(existingProduct, name, price);
                        await _productService.UpdateProductAsync(existingProduct);
                        await _urlRecordHelperService.CreateOrUpdateUrlRecordAsync(existingProduct, existingProduct.Name);
                        product = existingProduct;
                        // The counters rise before category linking, so a product whose category
                        // step later throws is still counted.
                        updatedCount++;
                    }
                    else
                    {
                        product = new Product();
                        FillProductProps(product, name, price);
                        // SKU and the simple product type are set only here, for new products.
                        product.Sku = sku;
                        product.ProductTypeId = (int)ProductType.SimpleProduct;
                        // The insert must come before the slug and category steps, because both
                        // use the product's Id.
                        await _productService.InsertProductAsync(product);
                        await _urlRecordHelperService.CreateOrUpdateUrlRecordAsync(product, product.Name);
                        createdCount++;
                    }

                    if (matchingCategories.Any())
                    {
                        var existingProductCategories = (await _categoryService.GetProductCategoriesByProductIdAsync(product.Id, showHidden: true)).ToList();

                        // Existing links are fetched first, and categories already linked are
                        // skipped, so re-importing the same file adds no duplicate mappings.
                        foreach (var cat in matchingCategories.Where(cat => existingProductCategories.All(pc => pc.CategoryId != cat.Id)))
                            await _categoryService.InsertProductCategoryAsync(new ProductCategory
                            {
                                ProductId = product.Id,
                                CategoryId = cat.Id,
                                DisplayOrder = 0
                            });
                    }
                    else
                    {
                        // The product stays saved when no category matches. Only a warning listing
                        // the names that were searched for is logged.
                        await _logger.WarningAsync($"Produkt '{sku}' nemá nalezenou žádnou odpovídající kategorii (names: {string.Join(", ", categoryNames)})");
                    }
                }
                catch (Exception ex)
                {
                    // The exception is caught per product, so the loop goes on with the next
                    // entry.
                    await _logger.ErrorAsync($"Chyba při importu produktu", ex);
                }
            }

            return (createdCount, updatedCount);
        }

        /// <summary>
        /// Vyplní vlastnosti produktu hodnotami názvu a ceny.
        /// </summary>
        /// <param name="product">Produkt.</param>
        /// <param name="name">Název produktu.</param>
        /// <param name="price">Cena produktu.</param>
        private void FillProductProps(Product product, string name, decimal price)
        {
            product.Name = name;
            product.Price = price;
            // Every imported product is made published and individually visible, including one
            // that was hidden or unpublished before.
            product.VisibleIndividually = true;
            product.Published = true;
            product.UpdatedOnUtc = DateTime.UtcNow;
            // Id is 0 only for a product not yet inserted, so updated products keep their original
            // creation time.
            if (product.Id == 0)
                product.CreatedOnUtc = DateTime.UtcNow;
        }
    }
}
