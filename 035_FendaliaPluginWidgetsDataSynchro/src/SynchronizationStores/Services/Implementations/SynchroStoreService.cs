/*
 * Applies an envelope of external stores to StoreExtender rows when store synchronization is on in
 * DataSynchronizationSettings. All extenders are loaded once. Each incoming store is matched by
 * ExternalID or created, its default price list, warehouse, payment and shipping fields are
 * overwritten, and the row is inserted or updated. The counts go to StaticLoggerHelper and to
 * nopCommerce's ILogger and are returned.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Services.Interfaces;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Services.Implementations
{
    /// <summary>
    /// Inserts or updates one StoreExtender per external store, matched by ExternalID; the link to
    /// a shop store (NOPCStoreID) is set in the admin and kept here.
    /// </summary>
    public class SynchroStoreService : ISynchroStoreService
    {
        private readonly IRepository<StoreExtender> _storeExtenderRepository;
        private readonly ISettingService _settingService;
        private readonly ILogger _nopLogger;
        private readonly StaticLoggerHelper _logger;

        public SynchroStoreService(IRepository<StoreExtender> storeExtenderRepository, ISettingService settingService, ILogger nopLogger)
        {
            _storeExtenderRepository = storeExtenderRepository;
            _settingService = settingService;
            _nopLogger = nopLogger;
            _logger = new StaticLoggerHelper("SynchroStoreService");
        }

        public async Task<string> ProcessStores(EnvelopeStoreDTO envelopeStoreDTO)
        {
            var settings = await _settingService.LoadSettingAsync<DataSynchronizationSettings>();
            // A disabled setting, a null envelope or a null store list ends the call with nothing
            // written or logged. An empty list runs on and reports zero counts.
            if (!settings.SynchronizationStoreEnabled || envelopeStoreDTO?.Stores == null)
                return "Store synchronization is off or the list is empty.";

            var inserted = 0;
            var updated = 0;
            // Extenders inserted during the loop are not added to this list; DistinctBy below
            // keeps one DTO per ExternalId, so no ID is inserted twice in one call.
            var extenders = _storeExtenderRepository.Table.ToList();
            // For example, IDs A, A, B and an empty one give two rows, and the first A wins.
            foreach (var dto in envelopeStoreDTO.Stores.Where(s => !string.IsNullOrEmpty(s.ExternalId)).DistinctBy(s => s.ExternalId))
            {
                var extender = extenders.FirstOrDefault(se => se.ExternalID == dto.ExternalId) ?? new StoreExtender { ExternalID = dto.ExternalId };
                extender.ExternalName = dto.ExternalName ?? dto.Name;
                extender.DefaultPriceListID = dto.DefaultPriceListID;
                extender.DefaultPriceListName = dto.DefaultPriceListName;
                // Warehouse values land in the DefaultStore fields, and DefaultShippingID goes
                // into DefaultShippmentID.
                extender.DefaultStoreID = dto.DefaultWarehouseID;
                extender.DefaultStoreName = dto.DefaultWarehouseName;
                extender.DefaultPaymentID = dto.DefaultPaymentID;
                extender.DefaultPaymentName = dto.DefaultPaymentName;
                extender.DefaultShippmentID = dto.DefaultShippingID;
                extender.DefaultShippmentName = dto.DefaultShippmentName;

                if (extender.Id == 0)
                {
                    await _storeExtenderRepository.InsertAsync(extender);
                    inserted++;
                }
                else
                {
                    await _storeExtenderRepository.UpdateAsync(extender);
                    updated++;
                }
            }

            var result = $"{nameof(SynchroStoreService)}: inserted {inserted} and updated {updated} stores.";
            _logger.LogSuccess(result);
            await _nopLogger.InformationAsync(result);
            return result;
        }
    }
}
