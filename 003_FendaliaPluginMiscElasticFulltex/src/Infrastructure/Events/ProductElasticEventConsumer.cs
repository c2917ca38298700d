/*
 * Keeps the Elasticsearch index in step with product changes. One class handles insert, update and
 * delete events for products. Each handler loads the current store's settings and returns early
 * unless ImmediatelyUpdate is on. Inserts and updates pass the whole product entity to the
 * indexing service, while deletes remove the document by product id.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;
using Nop;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Services.Configuration;
using Nop.Services.Events;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Events
{
    /// <summary>
    /// Startup registers this class separately under each of the three consumer interfaces, so each
    /// event type resolves its own instance.
    /// </summary>
    public class ProductElasticEventConsumer : IConsumer<EntityInsertedEvent<Product>>, IConsumer<EntityUpdatedEvent<Product>>, IConsumer<EntityDeletedEvent<Product>>
    {
        private readonly ElasticIndexingService _elasticIndexingService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public ProductElasticEventConsumer(
           ElasticIndexingService elasticIndexingService,
           ISettingService settingService,
             IStoreContext storeContext)
        {
            _elasticIndexingService = elasticIndexingService;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        public async Task HandleEventAsync(EntityInsertedEvent<Product> eventMessage)
        {
            var currentStore = await _storeContext.GetCurrentStoreAsync();
            // Settings are read on every event rather than cached, so toggling ImmediatelyUpdate
            // applies to the next product change.
            var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(currentStore.Id);

            if (!settings.ImmediatelyUpdate)
                return; // ⛔ Automatická indexace vypnuta v nastavení
            // Insert and update make the same call, so the indexing service receives both new and
            // already indexed products here.
            await _elasticIndexingService.IndexSingleProductAsync(eventMessage.Entity);
        }

        public async Task HandleEventAsync(EntityUpdatedEvent<Product> eventMessage)
        {
            var currentStore = await _storeContext.GetCurrentStoreAsync();
            var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(currentStore.Id);

            if (!settings.ImmediatelyUpdate)
                return; // ⛔ Automatická indexace vypnuta v nastavení

            await _elasticIndexingService.IndexSingleProductAsync(eventMessage.Entity);
        }

        public async Task HandleEventAsync(EntityDeletedEvent<Product> eventMessage)
        {
            var currentStore = await _storeContext.GetCurrentStoreAsync();
            var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(currentStore.Id);

            if (!settings.ImmediatelyUpdate)
                return; // ⛔ Automatická indexace vypnuta v nastavení

            await _elasticIndexingService.DeleteProductFromIndexAsync(eventMessage.Entity.Id);
        }
    }
}
