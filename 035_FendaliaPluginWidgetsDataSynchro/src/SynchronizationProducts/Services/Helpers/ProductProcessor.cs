/*
 * Syncs a batch of products sent in an envelope into the nopCommerce catalog. Each product is
 * found through its ProductExtender, which links an external ERP id to a catalog product id.
 * Linked products are updated. New single products are built by the insert helper and saved in one
 * batch, then matched back to get their ids, extender links and slugs. Products that share a pair
 * code with others go to the insert helper as a group. The extender map is then rebuilt so that
 * category links, units and store mappings can find every product. Store mappings are replaced,
 * the deleter runs, and a text summary is returned.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;
using System.Diagnostics;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers
{
    public sealed class ProductProcessor : IProductProcessor
    {
        private readonly IRepository<Product> _productRepository;
        private readonly ProductUnitHelper _productUnitHelper;
        private readonly IRepository<ProductExtender> _productExtenderRepository;
        private readonly ProductInsertProcessor _inserter;
        private readonly ProductUpdateProcessor _updator;
        private readonly ProductDeleteProcessor _deletor;
        private readonly StaticLoggerHelper _logger;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IRepository<StoreExtender> _storeExtendersRepository;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IStoreMappingDelete _storeMappingDelete;

        public ProductProcessor(
            ProductInsertProcessor inserter,
            ProductUpdateProcessor updator,
            ProductDeleteProcessor deletor,
            IRepository<ProductExtender> productExtenderRepository,
            IRepository<Product> productRepository,
            ProductUnitHelper productUnitHelper,
            IStoreMappingService storeMappingService,
            IStoreMappingDelete storeMappingDelete,
            IRepository<StoreExtender> storeExtenderspository,
            IUrlRecordService urlRecordService)
        {
            _inserter = inserter;
            _updator = updator;
            _deletor = deletor;
            _productExtenderRepository = productExtenderRepository;
            _productRepository = productRepository;
            _productUnitHelper = productUnitHelper;
            _urlRecordService = urlRecordService;
            _storeMappingService = storeMappingService;
            _storeExtendersRepository = storeExtenderspository;
            _storeMappingDelete = storeMappingDelete;
            // The logger is created here rather than injected, and it writes to the named log
            // "SynchroProductJobLog".
            _logger = new StaticLoggerHelper("SynchroProductJobLog");
        }

        /// <summary>
        /// The steps must keep this order: new extenders are saved, and the extender map is
        /// reloaded, before the category, unit and store steps, which look products up only by
        /// external id.
        /// </summary>
        public async Task<string> ProcessProducts(EnvelopeProductDTO envelope)
        {
            var stopwatch = Stopwatch.StartNew();
            var processedCount = 0;
            var updatedCount = 0;
            var insertedCount = 0;
            var deleted = "";

            // Soft-deleted rows are included, so a product that has been deleted still counts as
            // known and is sent to the updater, not inserted again.
            var productExtenders = await _productExtenderRepository
                .GetAll(selector: null, getCacheKey: null, includeDeleted: true)
                .Where(p => !string.IsNullOrEmpty(p.ExternalID))
                .ToListAsync();

            // DistinctBy keeps the first extender for each ExternalID, so ToDictionary cannot
            // throw on duplicate links; any later links with the same id are ignored.
            var productExtendersDictionary = productExtenders
                .DistinctBy(pe => pe.ExternalID)
                .ToDictionary(p => p.ExternalID, p => p);

            // Maps catalog ids to product rows, deleted ones included, so an extender can be
            // resolved to its product.
            var nopComProductsDictionary = _productRepository.GetAll(selector: null, getCacheKey: null, includeDeleted: true).ToDictionary(p => p.Id, p => p);

            // A product repeated in one envelope (same ERP id) is taken once, the first time.
            var envelopeProducts = envelope.Products.DistinctBy(p => p.ExternalERPID).ToList();

            // Only pair codes shared by two or more products are handled as a group further down.
            // For the codes A, A and B, the two A products form a group, and B is treated as an
            // ordinary product.
            var groupedProducts = envelopeProducts
                .Where(p => !string.IsNullOrEmpty(p.PairCode))
                .GroupBy(p => p.PairCode);

            var ungroupedProducts = envelopeProducts.Where(p => string.IsNullOrEmpty(p.PairCode));

            // Pair-code groups with a single member join the ungrouped products here.
            var groupedProductsWithOneItem = groupedProducts
            .Where(g => g.Count() == 1)
            .SelectMany(gp => gp.ToList());

            var products = ungroupedProducts.Concat(groupedProductsWithOneItem).ToList();

            var productsToCreate = new List<Product>();

            foreach (var productDTO in products)
            {
                // If an extender exists but its catalog row does not, the product is neither
                // updated nor inserted, and it is not counted.
                if (productExtendersDictionary.TryGetValue(productDTO.ExternalERPID, out var productExtender))
                {
                    if (nopComProductsDictionary.TryGetValue(productExtender.NOPCProductID, out var nopCommerceProduct))
                    {
                        await _updator.UpdateProduct(productExtender, productDTO, nopCommerceProduct);
                        updatedCount++;
                    }
                }
                else
                {
                    // A null result means no product is created for this DTO. Products that are
                    // returned are stored together after the loop.
                    var productToCreate = await _inserter.InsertProduct(productDTO);

                    if (productToCreate != null)
                    {
                        productsToCreate.Add(productToCreate);
                        insertedCount++;
                    }
                }
            }

            await _productRepository.InsertAsync(productsToCreate);

            // New products are matched back to their database rows by ManufacturerPartNumber,
            // which the insert step fills with the part number. Deleted products are left out, so a
            // product deleted earlier and sent again does not clash with its new row; ToDictionary
            // throws if two live products share a part number, and that aborts the whole import.
            var createdProducts = _productRepository.GetAll(selector: null, getCacheKey: null, includeDeleted: false)
                .Where(p => !string.IsNullOrEmpty(p.ManufacturerPartNumber))
                .ToDictionary(p => p.ManufacturerPartNumber, p => p);

            // New catalog ids are known only after the batch insert, so the ERP links are built
            // here from the part-number lookup.
            var prodiuctExtendersList = new List<ProductExtender>();

            foreach (var product in productsToCreate)
            {
                if (createdProducts.TryGetValue(product.ManufacturerPartNumber, out var createdProduct))
                {
                    // The ERP id comes from the first DTO whose PartNumber equals the new
                    // product's ManufacturerPartNumber. For example, a DTO with ERP id E1 and part
                    // number P1 becomes a product with part number P1 that gets row id 57, which
                    // gives the link E1 → 57.
                    var test = new ProductExtender
                    {
                        ExternalID = products.First(dto => dto.PartNumber == product.ManufacturerPartNumber).ExternalERPID,
                        NOPCProductID = createdProduct.Id
                    };

                    prodiuctExtendersList.Add(test);
                }
            }

            // These links must be saved before the extender map is reloaded, or the new products
            // would get no categories, units or store mappings.
            await _productExtenderRepository.InsertAsync(prodiuctExtendersList);

            foreach (var product in productsToCreate)
            {
                // A product without a name gets no slug. GetSeNameAsync turns the name into a
                // URL-safe name, ValidateSeNameAsync makes it unique among existing slugs, and the
                // slug is saved for language 0.
                if (!string.IsNullOrWhiteSpace(product.Name))
                {
                    var se = await _urlRecordService.GetSeNameAsync(product.Name, true, true);
                    se = await _urlRecordService.ValidateSeNameAsync(product, se, product.Name, true);
                    await _urlRecordService.SaveSlugAsync(product, se, 0);
                }
            }
            // Each multi-member group is inserted on its own. A failure is logged and the loop
            // moves on to the next group. processedCount counts every group that is attempted,
            // including those that fail.
            foreach (var groupOfProducts in groupedProducts)
            {
                try
                {
                    // Groups with a single member were already handled as ordinary products, so
                    // they are skipped here.
                    if (string.IsNullOrEmpty(groupOfProducts.Key) || groupOfProducts.Count() == 1)
                    {
                        continue;
                    };

                    await _inserter.InsertGroupedProduct(groupOfProducts.ToList());
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Product isnert/update failed. Product with ID {groupOfProducts.FirstOrDefault()?.PartNumber} was not found. {ex.Message}; {ex.StackTrace}");
                }

                processedCount++;
            }

            // The map is reloaded so that it holds the links inserted above.
            productExtenders = await _productExtenderRepository
               .GetAll(selector: null, getCacheKey: null, includeDeleted: true)
               .Where(p => !string.IsNullOrEmpty(p.ExternalID))
               .ToListAsync();

            productExtendersDictionary = productExtenders
                .DistinctBy(pe => pe.ExternalID)
                .ToDictionary(p => p.ExternalID, p => p);

            // Category entries whose ProductId has no extender are skipped without a log entry.
            foreach (var categoryDTO in envelope.Categories)
            {
                if (productExtendersDictionary.TryGetValue(categoryDTO.ProductId, out var pe))
                {
                    await _updator.UpdateProductCategoryAsync(categoryDTO.CategoryId, pe.NOPCProductID);
                }
            }

            // Units are grouped by product, so the helper receives all units of one product in a
            // single call.
            foreach (var item in envelope.Units.GroupBy(u => u.ProductId))
            {
                if (productExtendersDictionary.TryGetValue(item.Key, out var pe))
                {
                    await _productUnitHelper.SetOrUpdateProductUnitsAsync(pe.NOPCProductID, item.ToList(), _logger);
                }
            }

            // The products are reloaded so that rows created in this run can be found by id for
            // store mapping.
            nopComProductsDictionary = _productRepository.GetAll(selector: null, getCacheKey: null, includeDeleted: true).ToDictionary(p => p.Id, p => p);

            // Store entries with an empty StoreId are dropped. The rest are grouped by external
            // store id.
            var dictionaryProductToStoreAssingmentsByStore = envelope.Stores.Where(s => !string.IsNullOrEmpty(s.StoreId)).GroupBy(s => s.StoreId).ToDictionary(g => g.Key, g => g.ToList());

            // Every Product store mapping is removed before the mappings are rebuilt from the
            // envelope. A product that is not listed for any store ends up with no mapping, and a
            // failure later in the loop leaves only some mappings in place.
            await _storeMappingDelete.BulkDeleteStoreMappingsByEntityName(nameof(Product));

            // Store ID => List(Product ExternalID)
            foreach (var productcStoreAssignmentsDTO in dictionaryProductToStoreAssingmentsByStore)
            {
                // FirstOrDefault returns 0 when no StoreExtender matches, and the check below
                // treats 0 as an unknown store.
                var storeId = _storeExtendersRepository.Table
                                    .Where(se => se.ExternalID == productcStoreAssignmentsDTO.Key)
                                    .Select(se => se.NOPCStoreID)
                                    .FirstOrDefault();

                // When the store is unknown, every assignment for that store is skipped.
                if (storeId == 0)
                {
                    _logger.LogInfo("External ID of Store not found during assigning products to Store: " + productcStoreAssignmentsDTO.Key);
                    continue;
                }

                foreach (var productStoreAssignmentDTO in productcStoreAssignmentsDTO.Value)
                {
                    // A mapping is made only when the external product id has an extender and that
                    // extender's catalog row exists.
                    if (productExtendersDictionary.TryGetValue(productStoreAssignmentDTO.ProductId, out var pe) &&
                        nopComProductsDictionary.TryGetValue(pe.NOPCProductID, out var product))
                    {
                        await _storeMappingService.InsertStoreMappingAsync(product, storeId);
                    }
                }
            }

            // The deleter receives the envelope's full product list, duplicates included. Its
            // returned text is added to the summary.
            deleted = await _deletor.DeleteProductsAsync(envelope.Products);

            stopwatch.Stop();

            // The count is taken from the envelope before duplicates are removed, so it can be
            // larger than the updated count plus the inserted count.
            var result = $"Processed {envelope.Products.Count()} products. Time taken: {stopwatch.Elapsed} Datetime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}.";

            return $@"
                    {result}
                    Processed count: {processedCount}
                    Updated count: {updatedCount}
                    Inserted count: {insertedCount}
                    Delete result: {deleted}
    ";
        }
    }
}
