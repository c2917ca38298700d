/*
 * Imports categories from a Shoptet XML export into the nopCommerce catalog. The raw XML is run
 * through the import-categories.xslt stylesheet in the plugin's Content folder, and the resulting
 * Category elements are turned into lightweight records. Each record is then matched by name,
 * ignoring case, against the existing categories. A match is updated and anything else is
 * inserted. The method returns how many categories were inserted and how many were updated.
 */
using Microsoft.AspNetCore.Hosting;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;
using System.IO;
using System.Xml.XPath;

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Implementations
{
    public class ShoptetCategoryImportService : IShoptetCategoryImportService
    {
        private readonly IWebHostEnvironment _hostingEnvironment;
        private readonly ICategoryService _categoryService;
        private readonly ILogger _logger;
        private readonly IXmlTransformService _xmlTransformService;
        private readonly IUrlRecordHelperService _urlRecordHelperService;

        public ShoptetCategoryImportService(
            IWebHostEnvironment hostingEnvironment,
            ICategoryService categoryService,
            ILogger logger,
            IXmlTransformService xmlTransformService,
            IUrlRecordHelperService urlRecordHelperService
        )
        {
            _hostingEnvironment = hostingEnvironment;
            _categoryService = categoryService;
            _logger = logger;
            _xmlTransformService = xmlTransformService;
            _urlRecordHelperService = urlRecordHelperService;
        }

        /// <returns>(inserted, updated)</returns>
        public async Task<(int inserted, int updated)> ImportCategoriesAsync(Stream xmlStream)
        {
            // Disposing the StreamReader also disposes the caller's stream by default, so the
            // stream cannot be reused after this call.
            using var reader = new StreamReader(xmlStream);
            var shoptetXml = await reader.ReadToEndAsync();

            var xsltPath = Path.Combine(_hostingEnvironment.ContentRootPath,
                "Plugins",
                "Fendalia.Plugin.Misc.ImportShoptet",
                "Content",
                "import-categories.xslt");

            // A missing stylesheet aborts the import before any category is read or written.
            if (!File.Exists(xsltPath))
            {
                throw new FileNotFoundException("import-categories.xslt not found in: " + xsltPath);
            }

            await _logger.InformationAsync("Using XSLT path for categories: " + xsltPath);

            // Zavolat TransformXml() -> získáš XML
            var transformedXml = _xmlTransformService.TransformXml(shoptetXml, xsltPath);
            // A parse failure here is outside the per-category try block, so it aborts the whole
            // import.
            XDocument doc = XDocument.Parse(transformedXml);

            // A missing element reads as null. Records without a name are dropped, and an
            // unparsable DisplayOrder becomes 0. Published is true only for the exact lowercase
            // text "true", so "True" gives false.
            var externalCategories = doc.Descendants("Category")
                .Select(node => new
                {
                    Id = (string)node.Element("Id"),
                    ParentId = (string)node.Element("ParentId"),
                    Name = (string)node.Element("Name") ?? "",
                    Description = (string)node.Element("Description") ?? "",
                    DisplayOrder = int.TryParse((string)node.Element("DisplayOrder"), out var ord) ? ord : 0,
                    Published = ((string)node.Element("Published") == "true")
                })
                .Where(c => !string.IsNullOrEmpty(c.Name))
                .ToList();

            // Root categories (no ParentId) are handled first so their names exist before any
            // child looks them up. OrderBy is stable, so XML order is kept within each group.
            var orderedCategories = externalCategories.OrderBy(c => string.IsNullOrEmpty(c.ParentId) ? 0 : 1).ToList();

            IList<Category> existingAll = (await _categoryService.GetAllCategoriesAsync(showHidden: true)).ToList();
            // This working list grows as categories are inserted, so later records can match them
            // as parents or as existing names. It includes hidden categories because of
            // showHidden.
            var allCategories = existingAll.ToList();

            int inserted = 0, updated = 0;

            foreach (var extCat in orderedCategories)
            {
                try
                {
                    int parentCategoryId = 0;
                    if (!string.IsNullOrEmpty(extCat.ParentId))
                    {
                        // The parent is resolved in two steps: external Id to external name, then
                        // name to a store category Id. If either step fails, the category becomes
                        // top-level (0).
                        var parentExternal = externalCategories.FirstOrDefault(c => c.Id == extCat.ParentId);
                        if (parentExternal != null)
                        {
                            var maybe = allCategories.FirstOrDefault(c =>
                                c.Name.Equals(parentExternal.Name, StringComparison.OrdinalIgnoreCase));
                            if (maybe != null) parentCategoryId = maybe.Id;
                        }
                    }

                    // The first store category with the same name, ignoring case, is treated as
                    // the same category. Updating it overwrites its parent, even with 0.
                    var existing = allCategories.FirstOrDefault(c => c.Name.Equals(extCat.Name, StringComparison.OrdinalIgnoreCase));
                    if (existing != null)
                    {
                        FillCategoryProps(existing, extCat, parentCategoryId);
                        await _categoryService.UpdateCategoryAsync(existing);
                        await _urlRecordHelperService.CreateOrUpdateUrlRecordAsync(existing, existing.Name);
                        updated++;
                    }
                    else
                    {
                        var category = new Category();
                        FillCategoryProps(category, extCat, parentCategoryId);

                        await _categoryService.InsertCategoryAsync(category);
                        await _urlRecordHelperService.CreateOrUpdateUrlRecordAsync(category, category.Name);
                        inserted++;
                        allCategories.Add(category);
                    }
                }
                catch (Exception ex)
                {
                    // A failing category is logged and skipped, and neither counter changes, so
                    // the remaining categories still import.
                    await _logger.ErrorAsync("Chyba při importu kategorie " + extCat.Name, ex);
                }
            }

            return (inserted, updated);
        }

        /// <summary>
        /// The record is typed dynamic because the anonymous type has no name that could be
        /// declared. Its members are bound at runtime.
        /// </summary>
        private void FillCategoryProps(Category category, dynamic extCat, int parentCategoryId)
        {
            // 'extCat' je anonymní objekt s poli Id, ParentId, Name, Description, DisplayOrder, Published
            category.Name = extCat.Name;
            category.Description = extCat.Description;
            category.ParentCategoryId = parentCategoryId;
            category.DisplayOrder = extCat.DisplayOrder;
            category.Published = extCat.Published;
            category.UpdatedOnUtc = DateTime.UtcNow;
            // Id is still 0 only for a category that has not been inserted yet, so CreatedOnUtc is
            // set once, on creation.
            if (category.Id == 0)
                category.CreatedOnUtc = DateTime.UtcNow;
        }
    }
}
