/*
 * Writes an incoming price list envelope into the database when the synchronization setting is on.
 * ProcessPriceLists runs three passes in order: price lists, then customer-to-list mappings, then
 * per-product prices. Each pass loads the existing rows once into memory and matches each incoming
 * item against them. It then gives a fill helper a callback that either updates the matched row or
 * inserts a new one. The later passes resolve lists, customers and products through external ids,
 * so items whose references are not found are skipped without a write. Failures are logged per
 * item and the loop moves on.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using System.Diagnostics;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services.Implementations
{
    public sealed class PriceListService : IPriceListService
    {
        private readonly IRepository<PriceList> _priceListRepository;
        private readonly IRepository<PriceListCustomerMapping> _priceListCustomerMappingRepository;
        private readonly IRepository<PriceListPrice> _priceListPriceRepository;
        /// <summary>
        /// Customer extenders link external customer ids to NOP customer ids for the mapping pass.
        /// </summary>
        private readonly IRepository<CustomerExtender> _customerExtender;
        /// <summary>
        /// Product extenders do the same for products in the price pass.
        /// </summary>
        private readonly IRepository<ProductExtender> _productExtendersRepository;
        private readonly StaticLoggerHelper _logger;
        private readonly ISettingService _settingService;

        public PriceListService(
            ILogger logger,
            IRepository<PriceList> priceListRepository,
            IRepository<PriceListCustomerMapping> priceListCustomerMappingRepository,
            IRepository<PriceListPrice> priceListPriceRepository,
            IRepository<ProductExtender> productRepository,
            IRepository<CustomerExtender> customerExtender,
            ISettingService settingService
            )
        {
            // All error and progress messages from the three passes go through this helper under a
            // fixed log name.
            _logger = new StaticLoggerHelper("SynchroPriceListJobLog");
            _priceListRepository = priceListRepository;
            _priceListCustomerMappingRepository = priceListCustomerMappingRepository;
            _customerExtender = customerExtender;
            _priceListPriceRepository = priceListPriceRepository;
            _productExtendersRepository = productRepository;
            _settingService = settingService;
        }

        /// <summary>
        /// Returns an empty string when price list synchronization is off, otherwise a message with
        /// the elapsed time of all three passes. Item failures are only logged and are not
        /// reflected in the result.
        /// </summary>
        public async Task<string> ProcessPriceLists(PriceListEnvelopeDTO envelope)
        {
            var settings = await _settingService.LoadSettingAsync<DataSynchronizationSettings>();
            if (!settings.SynchronizationPricelistsEnabled)
            {
                return string.Empty;
            }

            var stopwatch = Stopwatch.StartNew();
            // Lists must come first because the mapping and price passes query the list repository
            // afresh, so lists inserted here can be found by their external id in the same
            // envelope.
            await InsertOrUpdatePriceLists(envelope.PriceLists);
            await InserOrUpdatePriceListsCustomerMappings(envelope.PriceListCustomerMappings);
            await InsertOrUpdatePriceListPrices(envelope.PriceListPrices);
            stopwatch.Stop();
            return $"Processed PriceLists, Mappings and Prices to Customer: {stopwatch.Elapsed}";
        }

        /// <summary>
        /// Builds lookups by external id for stored prices, lists and products, then writes a price
        /// only when both its list and its product are found. For example, a price whose list id
        /// matches no stored list is skipped without a log entry.
        /// </summary>
        private async Task InsertOrUpdatePriceListPrices(IEnumerable<PriceListPriceDTO> priceListPricesDTOs)
        {
            var allPrices = _priceListPriceRepository
                .GetAll()
                .Where(plp => !string.IsNullOrEmpty(plp.PriceListPriceExternalID))
                .ToDictionary(plp => plp.PriceListPriceExternalID, plp => plp);
            var allPriceListsDictionary = _priceListRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceListExternalId))
                .ToDictionary(pl => pl.PriceListExternalId, pl => pl);
            // When several product extenders share an external id, the first one wins, and its
            // NOPCProductID is the product the price is stored against.
            var allProductsDictionary = _productExtendersRepository
                .GetAll()
                .Where(p => !string.IsNullOrEmpty(p.ExternalID))
                .DistinctBy(pe => pe.ExternalID)
                .ToDictionary(p => p.ExternalID, p => p);

            foreach (var priceDTO in priceListPricesDTOs)
            {
                try
                {
                    if (allPriceListsDictionary.TryGetValue(priceDTO.PriceListID, out var existingPriceList)
                        && allProductsDictionary.TryGetValue(priceDTO.ProductID, out var existingProduct))
                    {
                        // An existing price is matched by the price row's own external id, not by
                        // list and product, so an update may also move it to another list or
                        // product.
                        if (allPrices.TryGetValue(priceDTO.PriceListPriceID, out var existingPrice))
                        {
                            await FillPriceListPriceProperties(existingPrice, priceDTO, async (price) => {
                                await _priceListPriceRepository.UpdateAsync(price);
                            }, existingPriceList.Id, existingProduct.NOPCProductID);
                        }
                        else
                        {
                            // The new row gets its values only inside the fill helper, before the
                            // insert callback runs.
                            existingPrice = new PriceListPrice();
                            await FillPriceListPriceProperties(existingPrice, priceDTO, async (price) => {
                                await _priceListPriceRepository.InsertAsync(price);
                            }, existingPriceList.Id, existingProduct.NOPCProductID);
                            // Added to the lookup, so a repeated id in one envelope updates this row.
                            allPrices[priceDTO.PriceListPriceID] = existingPrice;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached, for example, when a DTO carries a null list, product or price id,
                    // since Dictionary.TryGetValue throws on a null key. That item is then
                    // skipped.
                    _logger.LogError("Error processing Price List Price", ex);
                }
            }
        }

        /// <summary>
        /// Copies the resolved list and product ids, the price and the external id onto the row
        /// before saving it. A save failure is logged here and not rethrown, so the calling loop
        /// cannot tell it happened.
        /// </summary>
        private async Task FillPriceListPriceProperties(PriceListPrice existingPrice, PriceListPriceDTO priceDTO, Func<PriceListPrice, Task> saveFunction, int priceListId, int existingProductId)
        {
            existingPrice.PriceListId = priceListId;
            existingPrice.ProductId = existingProductId;
            existingPrice.Price = priceDTO.Price;
            existingPrice.PriceListPriceExternalID = priceDTO.PriceListPriceID;
            try
            {
                await saveFunction(existingPrice);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error saving Price List Price", ex);
            }
        }

        /// <summary>
        /// Mappings are not matched by an external id. A stored mapping is found by the pair of
        /// resolved NOP customer id and list id, searched linearly in the list loaded once at the
        /// start.
        /// </summary>
        private async Task InserOrUpdatePriceListsCustomerMappings(IEnumerable<PriceListCustomerMappingDTO> priceListCustomerMappingsDTOs)
        {
            var allMappings = _priceListCustomerMappingRepository.GetAll()
                .ToList();
            var allPriceListsDictionary = _priceListRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceListExternalId))
                .ToDictionary(pl => pl.PriceListExternalId, pl => pl);
            // Empty external ids are skipped and DistinctBy keeps the first extender for each id,
            // so duplicates don't throw.
            var allCustomerExtendersDictionary = _customerExtender
                .GetAll()
                .Where(ce => !string.IsNullOrEmpty(ce.ExternalID))
                .DistinctBy(ce => ce.ExternalID)
                .ToDictionary(ce => ce.ExternalID, ce => ce);
            // Marks the start of the pass in the static log.
            StaticLogger.LogError("Processing Price lists customer mapping");
            foreach (var mappingDTO in priceListCustomerMappingsDTOs)
            {
                try
                {
                    if (allPriceListsDictionary.TryGetValue(mappingDTO.PriceListID, out var priceList)
                        && allCustomerExtendersDictionary.TryGetValue(mappingDTO.CustomerID, out var customer))
                    {
                        // Both keys of this match are also what the fill helper writes, so an
                        // update in effect changes only the Order value.
                        var mapping = allMappings.FirstOrDefault(m => m.CustomerId == customer.NOPCCustomerID && m.PriceListId == priceList.Id);
                        if (mapping != null)
                        {
                            await FillPriceListCustomerMappingProperties(mapping, mappingDTO, async (mapping) => {
                                await _priceListCustomerMappingRepository.UpdateAsync(mapping);
                            }, nopCustomerId: customer.NOPCCustomerID, priceListId: priceList.Id);
                        }
                        else
                        {
                            mapping = new PriceListCustomerMapping();
                            await FillPriceListCustomerMappingProperties(mapping, mappingDTO, async (mapping) => {
                                await _priceListCustomerMappingRepository.InsertAsync(mapping);
                            }, nopCustomerId: customer.NOPCCustomerID, priceListId: priceList.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure goes to both the static log and the job logger, then the next
                    // mapping is processed.
                    StaticLogger.LogError("Error processing Price List Customer mapping", ex.Message, ex.StackTrace);
                    _logger.LogError("Error saving Price List Customer mapping", ex);
                }
            }
        }

        private async Task FillPriceListCustomerMappingProperties(PriceListCustomerMapping mapping, PriceListCustomerMappingDTO mappingDTO, Func<PriceListCustomerMapping, Task> saveFunction, int nopCustomerId, int priceListId)
        {
            // A missing Order is stored as 0.
            mapping.Order = mappingDTO.Order.HasValue ? mappingDTO.Order.Value : 0;
            mapping.CustomerId = nopCustomerId;
            mapping.PriceListId = priceListId;
            try
            {
                StaticLogger.LogInfo("Saving Price lists customer mapping");
                await saveFunction(mapping);
            }
            catch (Exception ex)
            {
                StaticLogger.LogError("Error saving Price List customer mapping", ex.Message, ex.StackTrace);
                _logger.LogError("Error saving Price List customer mapping", ex);
            }
        }

        /// <summary>
        /// Matches incoming lists to stored ones by code, ignoring case. An incoming "retail"
        /// updates a stored "RETAIL", and the fill helper then rewrites the code as "retail".
        /// </summary>
        private async Task InsertOrUpdatePriceLists(IEnumerable<PriceListDTO> priceListsDTOs)
        {
            // The list is loaded once. A list inserted here is added to it, so a code repeated in
            // the same envelope updates the row just inserted.
            var allPriceLists = _priceListRepository.GetAll().ToList();
            foreach (var priceListDTO in priceListsDTOs)
            {
                try
                {
                    // A stored list with a null code does not throw here; it simply matches no
                    // non-null incoming code.
                    var priceList = allPriceLists.FirstOrDefault(pl => string.Equals(pl.PriceListCode, priceListDTO.Code, StringComparison.OrdinalIgnoreCase));
                    if (priceList != null)
                    {
                        await FillPriceListProperties(priceList, priceListDTO, async (priceList) =>
                        {
                            await _priceListRepository.UpdateAsync(priceList);
                        });
                    }
                    else
                    {
                        priceList = new PriceList();
                        await FillPriceListProperties(priceList, priceListDTO, async (priceList) =>
                        {
                            await _priceListRepository.InsertAsync(priceList);
                        });
                        allPriceLists.Add(priceList);
                    }
                }
                catch (Exception ex)
                {
                    // Only failures outside the save are caught here, since the fill helper logs
                    // and swallows save errors itself.
                    _logger.LogError("PriceList error", ex);
                }
            }
        }

        /// <summary>
        /// The external id set here is the key the mapping and price passes use to find this list,
        /// so a changed PriceListId in the envelope changes which later items reach it.
        /// </summary>
        private async Task FillPriceListProperties(PriceList priceList, PriceListDTO priceListDTO, Func<PriceList, Task> saveFunction)
        {
            priceList.PriceListCode = priceListDTO.Code;
            priceList.PriceListName = priceListDTO.Name;
            priceList.PriceListExternalId = priceListDTO.PriceListId;
            try
            {
                await saveFunction(priceList);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error saving Price List", ex);
            }
        }
    }
}
