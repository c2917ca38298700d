/*
 * Keeps the search index in step with product changes in the store's data layer. Inserted and
 * updated products both go to the same single-product indexing call. A deleted product is removed
 * using only its id. Each handler completes only after the indexing service call completes.
 */
using System;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Events;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Events
{
    /// <summary>
    /// Event consumer obsluhující insert, update a delete entit Product v rámci nopCommerce
    /// a provádějící synchronizaci s Elasticsearch indexem.
    /// </summary>
    public class ProductElasticEventConsumer :
        IConsumer<EntityInsertedEvent<Product>>,
        IConsumer<EntityUpdatedEvent<Product>>,
        IConsumer<EntityDeletedEvent<Product>>
    {
        private readonly ElasticIndexingService _elasticIndexingService;

        public ProductElasticEventConsumer(
            ElasticIndexingService elasticIndexingService)
        {
            _elasticIndexingService = elasticIndexingService;
        }

        /// <summary>
        /// Insert and update share one call, so that call has to handle both a new document and an
        /// existing one.
        /// </summary>
        public async Task HandleEventAsync(EntityInsertedEvent<Product> eventMessage) => await _elasticIndexingService.IndexSingleProductAsync(eventMessage.Entity);

        public async Task HandleEventAsync(EntityUpdatedEvent<Product> eventMessage) => await _elasticIndexingService.IndexSingleProductAsync(eventMessage.Entity);

        /// <summary>
        /// Deletion passes only the id, since the removed product's other data is no longer needed
        /// for the index.
        /// </summary>
        public async Task HandleEventAsync(EntityDeletedEvent<Product> eventMessage) => await _elasticIndexingService.DeleteProductFromIndexAsync(eventMessage.Entity.Id);
    }
}
