/*
 * Synchronises shop products with a list of ERP product DTOs in one pass. All extender records
 * that have an ERP id, and all shop products, are first read into in-memory dictionaries, so no
 * DTO needs its own query. A DTO whose ERP id has an extender goes to the update processor
 * together with its linked product; any other DTO goes to the insert processor. After every DTO is
 * handled, the whole list goes to the delete processor. The method returns a text summary of the
 * counts, the elapsed time and the delete result.
 */
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;
using Fendalia.Plugin.Misc.S5SynchroProduct.Repository;
using Fendalia.Plugin.Widgets.ProductAttachments.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.Services;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Fendalia.Nop.Utils.Logging;

using Nop.Services.Media;

using Nop.Services.Seo;
using System.Diagnostics;
using System.Text.Json;
using System.Runtime.InteropServices.ObjectiveC;
using Nop.Core.Caching;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Fendalia.Plugin.Misc.S5SynchroCategories.Repository;
using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Fendalia.Plugin.Misc.S5SynchroCore.Services;


namespace Fendalia.Plugin.Misc.S5SynchroProduct.Services.Helpers;

    public sealed class ProductProcessor : IProductProcessor
    {
        private readonly IRepository<Nop.Core.Domain.Catalog.Product> _productRepository;
        private readonly IRepository<ProductExtender> _productExtenderRepository;
        private readonly ProductInsertProcessor _inserter;
        private readonly ProductUpdateProcessor _updator;
        private readonly ProductDeleteProcessor _deletor;
        private readonly StaticLoggerHelper _logger;
        private readonly ILogger _nopLogger;

        public ProductProcessor(ProductInsertProcessor inserter, ProductUpdateProcessor updator, ProductDeleteProcessor deletor, IRepository<ProductExtender> productExtenderRepository, IRepository<Nop.Core.Domain.Catalog.Product> productRepository, ILogger nopLogger)
        {
            _inserter = inserter;
            _updator = updator;
            _deletor = deletor;
            _nopLogger = nopLogger;
            _productExtenderRepository = productExtenderRepository;
            _productRepository = productRepository;
            _logger = new StaticLoggerHelper("SynchroProductJobLog");
        }

    public async Task<string> ProcessProducts(IEnumerable<ProductDTO> productDTOlist)
    {
        var stopwatch = Stopwatch.StartNew();
        int processedCount = 0;
        int updatedCount = 0;
        int insertedCount = 0;
        string deleteResult = "";

        // Načtení všech potřebných dat najednou
        var productExtendersDictionary = _productExtenderRepository.GetAll()
            .Where(p => !string.IsNullOrEmpty(p.ExternalERPID))
            .ToDictionary(p => p.ExternalERPID, p => p);

        // Keyed by product Id, so each extender's NOPCProductID resolves in memory. ToDictionary,
        // here and for the extenders above, throws when two entries share a key, which would stop
        // the run before any DTO is handled.
        var nopComProductsDictionary = _productRepository.GetAll()
            .ToDictionary(p => p.Id, p => p);

        // Iterace nad ProductDTO v RAM
        foreach (var productDTO in productDTOlist)
        {
            try
            {
                // TryGetValue throws ArgumentNullException when a DTO's ERP id is null; the catch
                // below logs it and the loop moves on to the next DTO.
                if (productExtendersDictionary.TryGetValue(productDTO.ExternalERPID, out var productExtender))
                {
                    // When the extender points to a product Id that was not loaded, TryGetValue
                    // leaves nopComProduct null and the updater receives null.
                    nopComProductsDictionary.TryGetValue(productExtender.NOPCProductID, out var nopComProduct);
                    await _updator.UpdateProduct(productExtender, productDTO, nopComProduct);
                    updatedCount++;
                }
                else
                {
                    await _inserter.InsertProduct(productDTO);
                    insertedCount++;
                }
            }
            catch (Exception ex)
            {
                // Failures in the lookup, update or insert all end here, and the DTO is still
                // counted as processed but neither as updated nor as inserted. Processed minus
                // updated minus inserted therefore gives the failures: 10 DTOs with 7 updates and
                // 2 inserts means 1 failure.
                _logger.LogError("Product isnert/update failed. Product with id " + productDTO.ExternalERPID + " was not found.");
            }

            processedCount++;
        }

        // Mazání produktů, které nejsou v DTO
        deleteResult = await _deletor.DeleteProductsAsync(productDTOlist);

        stopwatch.Stop();
        // Count() enumerates the DTO sequence again, as the loop and the delete step already did,
        // so a lazily built sequence is evaluated more than once.
        var InfoLog = $"Processed {productDTOlist.Count()} products. Time taken: {stopwatch.Elapsed} Datetime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}.";
        return $@"
                    {InfoLog}
                    Processed count: {processedCount}
                    Updated count: {updatedCount}
                    Inserted count: {insertedCount}
                    Delete result: {deleteResult}
    ";
}
    }
