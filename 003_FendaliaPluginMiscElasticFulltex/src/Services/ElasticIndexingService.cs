/*
 * Keeps Elasticsearch documents in step with catalog products, using the injected client and the
 * index name it reads from the settings on each call. A full run loads every product of the
 * current store in one page, maps each product with its SEO name, and sends all of them in one
 * bulk request. A single product is indexed or deleted by its product id. Errors inside the try
 * blocks are logged, not thrown.
 */
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nest;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Models;
using Nop.Services.Seo;
using Nop.Services.Logging;
using Nop.Core;
using Nop.Services.Configuration;


namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services;

public class ElasticIndexingService
{
    private readonly IProductService _productService;
    private readonly IStoreContext _storeContext;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IElasticClient _elasticClient;
    private readonly ILogger _logger;
    private readonly ISettingService _settingService;

    public ElasticIndexingService(
        IProductService productService,
        IStoreContext storeContext,
        IUrlRecordService urlRecordService,
        IElasticClient elasticClient,
        ILogger logger,
        ISettingService settingService)
    {
        _productService = productService;
        _storeContext = storeContext;
        _urlRecordService = urlRecordService;
        _elasticClient = elasticClient;
        _logger = logger;
        _settingService = settingService;
    }

    public async Task IndexAllProductsAsync()
    {
        // Settings are loaded outside the try, so a failure here goes to the caller instead of
        // being logged.
        var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>();
        try
        {
            var store = await _storeContext.GetCurrentStoreAsync();

            // pageSize int.MaxValue fetches every matching product in one page, so the whole
            // catalog is held in memory and sent in one bulk body. This call passes no keywords,
            // so if ElasticProductService serves IProductService, it takes that service's database
            // path.
            var products = await _productService.SearchProductsAsync(
                pageIndex: 0,
                pageSize: int.MaxValue,
                storeId: store.Id
            );

            var bulkDescriptor = new BulkDescriptor();

            foreach (var product in products)
            {
                var indexModel = await MapToIndexModelAsync(product);
                // The product id becomes the document id, so running the full index again replaces
                // the existing documents instead of adding copies.
                bulkDescriptor.Index<ProductIndexModel>(op => op
                    .Index(settings.IndexName)
                    .Id(product.Id)
                    .Document(indexModel));
            }

            // Odeslání Bulk požadavku
            var bulkResponse = await _elasticClient.BulkAsync(bulkDescriptor);
            // Errors is true when at least one item failed. Items that succeeded stay indexed, and
            // the log does not name the failed items.
            if (bulkResponse.Errors)
            {
                await _logger.WarningAsync($"ElasticIndexingService: Some items failed to index.");
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"ElasticIndexingService: An error occurred while indexing products to Elasticsearch.", ex);
        }
    }

    /// <summary>
    /// Indexes a single product (used by Nop Event Consumer when a product is updated/created).
    /// </summary>
    /// <param name="product">Product entity from Nop</param>
    public async Task IndexSingleProductAsync(Product product)
    {
        var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>();
        try
        {
            var indexModel = await MapToIndexModelAsync(product);

            // Indexing with an id that already exists overwrites that document, so the same call
            // works for both created and updated products.
            await _elasticClient.IndexAsync(indexModel, idx => idx
                .Index(settings.IndexName)
                .Id(product.Id));
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"ElasticIndexingService: An error occurred while indexing a product.", ex);
        }
    }

    /// <summary>
    /// Maps a Nop.Core.Domain.Catalog.Product to ProductIndexModel
    /// </summary>
    private async Task<ProductIndexModel> MapToIndexModelAsync(Product product)
    {
        // A null product throws here, and the caller's catch block turns that into a logged error.
        if (product == null)
            throw new ArgumentNullException(nameof(product));

        // The SEO slug is looked up per product, so a full run makes one lookup for each product.
        var seName = await _urlRecordService.GetSeNameAsync(product);

        return new ProductIndexModel
        {
            ProductId = product.Id,
            Name = product.Name,
            Description = product.FullDescription,
            Sku = product.Sku,
            SeName = seName,
            Price = product.Price
        };
    }

        /// <summary>
        /// Removes a product from Elasticsearch index (used when product is deleted in Nop).
        /// </summary>
        /// <param name="productId">The Nop product ID</param>
        public async Task DeleteProductFromIndexAsync(int productId)
        {
            var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>();
            try
            {
                // The document is found by the product id within the configured index.
                await _elasticClient.DeleteAsync<ProductIndexModel>(productId, d => d.Index(settings.IndexName));
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"ElasticIndexingService: An error occurred while removing product from the index.", ex);
            }
        }
}
