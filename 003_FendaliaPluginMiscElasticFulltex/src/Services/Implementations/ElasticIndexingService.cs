/*
 * Pushes catalog products into per-store Elasticsearch indexes, either the whole catalog as one
 * bulk request per store or one product at a time, and removes products from them. Every path
 * loads each store's settings, skips stores without a server address, takes a client from the
 * shared static cache and resolves the index name with the same helper. Single-product indexing
 * and deletion share a static table of per-product semaphores, so calls for the same product Id
 * run one after another while different products proceed in parallel. Documents are built by
 * MapToIndexModelAsync, which strips HTML tags from the descriptions.
 */
using Nest;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Models;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Helpers;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;

/// <summary>
/// Service for full indexing of products into Elasticsearch per store and language
/// </summary>
public class ElasticIndexingService
{
    private readonly IProductService _productService;
    private readonly IStoreService _storeService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly ILogger _logger;
    private readonly ISettingService _settingService;
    private readonly IStoreMappingService _storeMappingService;
    // One client is kept per server address and credentials and shared by every call, so its
    // connection pool is reused instead of being built anew each time.
    private static readonly ConcurrentDictionary<string, ElasticClient> _clients = new();

    public ElasticIndexingService(
        IProductService productService,
        IStoreService storeService,
        IUrlRecordService urlRecordService,
        ILogger logger,
        ISettingService settingService,
        IStoreMappingService storeMappingService)
    {
        _productService = productService;
        _storeService = storeService;
        _urlRecordService = urlRecordService;
        _logger = logger;
        _settingService = settingService;
        _storeMappingService = storeMappingService;
    }

    /// <summary>
    /// Indexes all published and non-deleted products per store/language
    /// Uses Bulk API for efficient indexing
    /// </summary>
    public async Task IndexAllProductsAsync()
    {
        try
        {
            var stores = await _storeService.GetAllStoresAsync();
            // Load all products (including those not visible individually)
            var allProducts = await _productService.SearchProductsAsync(
                pageIndex: 0,
                pageSize: int.MaxValue,
                visibleIndividuallyOnly: false,
                showHidden: false,
                overridePublished: null);

            foreach (var store in stores)
            {
                var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(store.Id);

                if (string.IsNullOrWhiteSpace(settings.ServerAddress))
                {
                    continue;
                }

                // ConcurrentDictionary.GetOrAdd may run the factory more than once when calls
                // race, but only one client is kept per key and returned to all of them.
                var client = _clients.GetOrAdd(ElasticIndexHelper.ClientKey(settings), _ => new ElasticClient(new ConnectionSettings(new Uri(settings.ServerAddress)).Authenticate(settings)));

                var indexName = ElasticIndexHelper.GetIndexName(settings.IndexName, store.Id);

                // All eligible products of one store go into a single bulk descriptor, so N
                // products are sent as one request of N index operations keyed by product Id, each
                // replacing any document with the same Id.
                var bulkDescriptor = new BulkDescriptor();
                var count = 0;

                foreach (var product in allProducts)
                {
                    // Check if product is mapped to store (if store mode is set) and still Published and not deleted
                    if (!await _storeMappingService.AuthorizeAsync(product, store.Id) || !product.Published || product.Deleted)
                    {
                        continue;
                    }

                    var doc = await MapToIndexModelAsync(product);
                    bulkDescriptor.Index<ProductIndexModel>(op => op
                        .Index(indexName)
                        .Id(product.Id)
                        .Document(doc));
                    count++;
                }

                // A store with no eligible products sends no request and logs nothing.
                if (count == 0)
                {
                    continue;
                }

                var response = await client.BulkAsync(bulkDescriptor);

                // Errors is true when at least one item failed; the count logged below is the
                // number queued, not the number accepted.
                if (response.Errors)
                {
                    await _logger.WarningAsync(
                        $"ElasticIndexingService: Some items failed for store {store.Name}");
                }

                await _logger.InformationAsync($"[Elastic] Store {store.Id} indexed {count} products");
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("ElasticIndexingService: Error while indexing products.", ex);
        }
    }

    /// <summary>
    /// Indexes a single product to all stores
    /// </summary>
    public async Task IndexSingleProductAsync(Product product)
    {
        if (product == null)
        {
            return;
        }

        // The semaphore table is shared with DeleteProductFromIndexAsync, so an index and a delete
        // for the same product Id never overlap. The plain lock only guards the dictionary lookup,
        // and the wait happens outside it because await is not allowed inside a lock.
        SemaphoreSlim semaphore;
        // Get or create a semaphore for this specific product Id
        lock (_lock)
        {
            if (!_locks.TryGetValue(product.Id, out semaphore!))
            {
                semaphore = new SemaphoreSlim(1, 1);
                _locks[product.Id] = semaphore;
            }
        }

        await semaphore.WaitAsync();
        try
        {
            var stores = await _storeService.GetAllStoresAsync();
            // The product is reloaded from the database so the index reflects the stored record;
            // the passed-in instance is used only for its Id.
            var dbProduct = await _productService.GetProductByIdAsync(product.Id);

            // Every store's copy is deleted first and re-added below only where the product still
            // belongs, so a product that was unpublished or unmapped from a store drops out of
            // that index. These deletes have no per-store catch, so an exception here goes to the
            // outer catch and skips re-indexing.
            foreach (var store in stores)
            {
                // Delete from index for ALL stores
                var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(store.Id);

                if (string.IsNullOrWhiteSpace(settings.ServerAddress))
                {
                    continue;
                }

                var client = _clients.GetOrAdd(ElasticIndexHelper.ClientKey(settings), _ => new ElasticClient(new ConnectionSettings(new Uri(settings.ServerAddress)).Authenticate(settings)));

                var indexName = ElasticIndexHelper.GetIndexName(settings.IndexName, store.Id);
                await client.DeleteAsync<ProductIndexModel>(product.Id, d => d.Index(indexName));
            }

            // If we don't have a valid database product record or it's deleted, skip re-index
            if (dbProduct == null || dbProduct.Deleted)
            {
                // Returning here still runs the finally block, which releases the semaphore.
                return;
            }

            foreach (var store in stores)
            {
                // Each store has its own catch, so a failure is logged and the remaining stores
                // are still indexed.
                try
                {
                    var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(store.Id);

                    if (string.IsNullOrWhiteSpace(settings.ServerAddress))
                    {
                        continue;
                    }

                    var client = _clients.GetOrAdd(ElasticIndexHelper.ClientKey(settings), _ => new ElasticClient(new ConnectionSettings(new Uri(settings.ServerAddress)).Authenticate(settings)));

                    var indexName = ElasticIndexHelper.GetIndexName(settings.IndexName, store.Id);

                    // Only index if the product is supposed to be in this store and is Published
                    if (!await _storeMappingService.AuthorizeAsync(dbProduct, store.Id) || !dbProduct.Published)
                    {
                        continue;
                    }

                    // Use the database product to build the model
                    var model = await MapToIndexModelAsync(dbProduct);
                    // Indexing with an explicit Id writes the document under the same Id that was
                    // deleted above.
                    await client.IndexAsync(model, i => i
                        .Index(indexName)
                        .Id(dbProduct.Id));
                }
                catch (Exception ex)
                {
                    await _logger.ErrorAsync(
                        $"ElasticIndexingService: Failed indexing product {dbProduct?.Id} for store {store.Id}",
                        ex);
                }
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("ElasticIndexingService: Error while indexing single product.", ex);
        }
        finally
        {
            // Releasing in finally keeps the semaphore usable after an exception; otherwise later
            // calls for this product would wait forever.
            semaphore.Release();
        }
    }

    /// <summary>
    /// Semaphores are created on first use for each product Id and are kept for the life of the
    /// process; _lock guards every read and write of this dictionary.
    /// </summary>
    private static readonly Dictionary<int, SemaphoreSlim> _locks = new();
    private static readonly object _lock = new();
    /// <summary>
    /// Removes a product from Elasticsearch index
    /// </summary>
    public async Task DeleteProductFromIndexAsync(int productId)
    {
        // Uses the same per-product semaphore as IndexSingleProductAsync, so a delete waits for
        // any indexing of that product in progress.
        SemaphoreSlim semaphore;
        // Get or create a semaphore for this specific product Id
        lock (_lock)
        {
            if (!_locks.TryGetValue(productId, out semaphore!))
            {
                semaphore = new SemaphoreSlim(1, 1);
                _locks[productId] = semaphore;
            }
        }

        await semaphore.WaitAsync();
        try
        {
            var stores = await _storeService.GetAllStoresAsync();
            foreach (var store in stores)
            {
                var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(store.Id);

                if (string.IsNullOrWhiteSpace(settings.ServerAddress))
                {
                    continue;
                }

                var client = _clients.GetOrAdd(ElasticIndexHelper.ClientKey(settings), _ => new ElasticClient(new ConnectionSettings(new Uri(settings.ServerAddress)).Authenticate(settings)));

                var indexName = ElasticIndexHelper.GetIndexName(settings.IndexName, store.Id);
                // Delete by document Id
                await client.DeleteAsync<ProductIndexModel>(productId, d => d.Index(indexName));
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("ElasticIndexingService: Error while deleting product from index.", ex);
        }
        finally
        {
            // Release the semaphore so that subsequent calls do not block
            semaphore.Release();
        }
    }

    /// <summary>
    /// Maps Product to ProductIndexModel
    /// </summary>
    private async Task<ProductIndexModel?> MapToIndexModelAsync(Product product)
    {
        if (product == null)
        {
            return null;
        }

        // The SEO name is looked up once per product, so a full run makes one lookup for each
        // indexed product.
        var seName = await _urlRecordService.GetSeNameAsync(product);

        // Clean HTML from description
        const string htmlPattern = "<.*?>";
        // Full and short descriptions are joined with a space, and each tag matched by the lazy
        // pattern becomes a space. For example, "<p>Red</p>" with a null short description gives "
        // Red  ", and two null descriptions give " ".
        var cleanDescription = Regex.Replace(
            string.Join(" ",
                product.FullDescription ?? "",
                product.ShortDescription ?? ""),
            htmlPattern,
            " ");

        return new ProductIndexModel
        {
            ProductId = product.Id,
            Name = product.Name,
            Description = cleanDescription,
            Sku = product.Sku,
            SeName = seName,
            Price = product.Price,

            // duplicate field used as a suggestion endpoint
            NameSuggest = product.Name
        };
    }
}
