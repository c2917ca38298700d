/*
 * Copies price levels and their links from an incoming price list envelope into the database
 * through the injected repositories. ProcessPriceLevels runs four passes in a fixed order: price
 * levels first, then customer mappings, price-level prices, and price-level-to-price-list
 * mappings. Each later pass reloads the price levels and matches the envelope's external IDs
 * against them, so the levels saved by the first pass are what the others link to. Every pass
 * loads its tables into memory once and builds lookups before looping. It then inserts or updates
 * one record at a time, and an exception on a record is logged without stopping the rest.
 */
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Domain;
using Nop.Data;
using Nop.Services.Logging;
using System.Diagnostics;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services
{
    public sealed class PriceLevelService : IPriceLevelService
    {
        IRepository<PriceLevel> _priceLevelRepository;
        IRepository<PriceLevelCustomerMapping> _priceLevelCustomerMappingRepository;
        IRepository<PriceLevelPriceListPriceMapping> _priceLevelPriceRepository;
        IRepository<PriceListPrice> _priceListPriceRepository;
        IRepository<CustomerExtender> _customerExtender;
        IRepository<PriceLevelPriceListMapping> _priceLevelPriceListMappingRepository;
        IRepository<PriceList> _priceListRepository;
        private readonly StaticLoggerHelper _logger;

        public PriceLevelService(
            global::Nop.Services.Logging.ILogger logger,
            IRepository<PriceLevel> priceLevelRepository,
            IRepository<PriceLevelCustomerMapping> priceLevelCustomerMappingRepository,
            IRepository<PriceLevelPriceListPriceMapping> priceLevelPriceRepository,
            IRepository<PriceListPrice> priceListPriceRepository,
            IRepository<CustomerExtender> customerExtender,
            IRepository<PriceLevelPriceListMapping> priceLevelPriceListMappingRepository,
            IRepository<PriceList> priceListRepository)
        {
            // Errors from every pass and every save are written through this helper under the log
            // name given here.
            _logger = new StaticLoggerHelper("SynchroPriceLevelJobLog");
            _priceLevelRepository = priceLevelRepository;
            _priceLevelCustomerMappingRepository = priceLevelCustomerMappingRepository;
            _priceLevelPriceRepository = priceLevelPriceRepository;
            _priceListPriceRepository = priceListPriceRepository;
            _customerExtender = customerExtender;
            _priceLevelPriceListMappingRepository = priceLevelPriceListMappingRepository;
            _priceListRepository = priceListRepository;
        }

        /// <summary>
        /// The order of the four calls matters: customer, price and price-list links resolve price
        /// levels by external ID, so levels must be saved before them. A null collection in the
        /// envelope throws at its foreach, outside the per-record try, which ends this method and
        /// skips the passes after it. The result is a summary string with the total elapsed time.
        /// </summary>
        public async Task<string> ProcessPriceLevels(PriceListEnvelopeDTO envelope)
        {
            var timer = Stopwatch.StartNew();
            await InsertOrUpdatePriceLevels(envelope.PriceLevels);
            await InsertOrUpdatePriceLevelsCustomerMappings(envelope.PriceLevelCustomerMappings);
            await InsertOrUpdatePriceLevelPricesMappings(envelope.PriceLevelPrices);
            await InsertOrUpdatePriceLevelPriceListMappings(envelope.PriceLevelPriceListMappings);
            timer.Stop();
            return $"Processed PriceLevels, Customer Mappings and Prices to Customer: {timer.Elapsed}";
        }

        private async Task InsertOrUpdatePriceLevelPriceListMappings(
            IEnumerable<PriceLevelPriceListMappingDTO> priceLevelPriceListMappings)
        {
            // Existing links are kept as a list and searched linearly for each record; links
            // inserted during this loop are not added to it.
            var allMappings = _priceLevelPriceListMappingRepository.GetAll().ToList();
            // Price lists with a null or empty external ID are left out because they cannot be
            // matched. ToDictionary throws if two stored price lists share an external ID, and
            // that happens before the loop's try, so the exception leaves the method.
            var allPriceLists = _priceListRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceListExternalId))
                .ToDictionary(pl => pl.PriceListExternalId, pl => pl);
            var allPriceLevels = _priceLevelRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId))
                .ToDictionary(pl => pl.PriceLevelExternalId, pl => pl);

            foreach (var priceLevelPriceListMapping in priceLevelPriceListMappings)
            {
                try
                {
                    // A record is only handled when both its price level and its price list
                    // resolve; otherwise it is skipped without logging.
                    if (allPriceLevels.TryGetValue(priceLevelPriceListMapping.PriceLevelID,
                            out PriceLevel existingPriceLevel) &&
                        allPriceLists.TryGetValue(priceLevelPriceListMapping.PriceListID,
                            out PriceList existingPriceList))
                    {
                        var exists = allMappings.FirstOrDefault(m =>
                            m.PriceLevelId == existingPriceLevel.Id && m.PriceListId == existingPriceList.Id);

                        // A link holds nothing but the two IDs, so an existing match needs no
                        // update and only missing pairs are inserted.
                        if (exists == null)
                        {
                            var newMapping = new PriceLevelPriceListMapping
                            {
                                PriceLevelId = existingPriceLevel.Id,
                                PriceListId = existingPriceList.Id
                            };

                            await _priceLevelPriceListMappingRepository.InsertAsync(newMapping, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error processing Price Level Price List mapping", ex);
                }
            }
        }

        private async Task InsertOrUpdatePriceLevelPricesMappings(
            IEnumerable<PriceLevelPricePriceListPriceMappingDTO> priceLevelPricesDTOs)
        {
            // Maps each stored price list price by its external ID, skipping those without one, so
            // the DTO's PriceListPriceID can be resolved to a database row.
            var allPriceListPrices = _priceListPriceRepository.GetAll()
                .Where(plp => !string.IsNullOrEmpty(plp.PriceListPriceExternalID))
                .ToDictionary(plp => plp.PriceListPriceExternalID,
                    plp => plp);
            var allPriceLevelsDictionary = _priceLevelRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId))
                .ToDictionary(pl => pl.PriceLevelExternalId,
                    pl => pl);
            // The key is the pair of database IDs. Tuple compares by value, so a fresh
            // Tuple.Create(12, 3) finds the mapping stored for price list price 12 and level 3.
            // Two stored rows with the same pair would make ToDictionary throw before the loop.
            var allPriceLevelPriceMappings = _priceLevelPriceRepository.GetAll()
                .ToDictionary(
                    price => Tuple.Create(price.PriceListPriceId, price.PriceLevelId), price => price);

            foreach (PriceLevelPricePriceListPriceMappingDTO priceLevelPriceDTO in priceLevelPricesDTOs)
            {
                try
                {
                    // Both the price list price and the price level must resolve; unresolved
                    // records are skipped without a log entry.
                    if (allPriceListPrices.TryGetValue(priceLevelPriceDTO.PriceListPriceID,
                            out PriceListPrice priceListPrice) &&
                        allPriceLevelsDictionary.TryGetValue(priceLevelPriceDTO.PriceLevelID, out PriceLevel priceLevel))
                    {
                        var priceListPriceIdPriceLevelIdTuple = Tuple.Create(priceListPrice.Id, priceLevel.Id);
                        if (allPriceLevelPriceMappings.TryGetValue(priceListPriceIdPriceLevelIdTuple,
                                out PriceLevelPriceListPriceMapping existingPriceLevelPriceValues))
                        {
                            // An existing mapping is refilled and updated, so only its Price can
                            // actually change, since the IDs equal the key it was found by.
                            await FillPriceLevelPriceMappingProperties(existingPriceLevelPriceValues,
                                priceLevelPriceDTO,
                                async mapping => await _priceLevelPriceRepository.UpdateAsync(mapping, true),
                                priceListPrice.Id, priceLevel.Id);
                        }
                        else
                        {
                            var priceLevelPriceValues = new PriceLevelPriceListPriceMapping();
                            await FillPriceLevelPriceMappingProperties(priceLevelPriceValues, priceLevelPriceDTO,
                                async (mapping) => await _priceLevelPriceRepository.InsertAsync(mapping, true),
                                priceListPrice.Id, priceLevel.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error processing Price Level Price List price mapping", ex);
                }
            }
        }

        /// <summary>
        /// Sets both foreign keys and the price, then saves through the supplied delegate, which
        /// decides whether this is an insert or an update. Save errors are caught and logged here,
        /// so the caller's catch only sees failures from the lookups.
        /// </summary>
        private async Task FillPriceLevelPriceMappingProperties(PriceLevelPriceListPriceMapping mapping,
            PriceLevelPricePriceListPriceMappingDTO priceLevelPriceDTO,
            Func<PriceLevelPriceListPriceMapping, Task> saveFunction,
            int priceListPriceId, int priceLevelId)
        {
            mapping.PriceLevelId = priceLevelId;
            mapping.PriceListPriceId = priceListPriceId;
            mapping.Price = priceLevelPriceDTO.Price;

            try
            {
                await saveFunction(mapping);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error saving Price Level Price List price mapping", ex);
            }
        }

        private async Task InsertOrUpdatePriceLevelsCustomerMappings(
            IEnumerable<PriceLevelCustomerMappingDTO> priceListCustomerMappingsDTOs)
        {
            // Existing customer links are loaded once and searched linearly per record; new
            // inserts are not added to this list.
            var allMappings = _priceLevelCustomerMappingRepository.GetAll().ToList();
            var allPriceLevelsDictionary = _priceLevelRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId))
                .ToDictionary(pl => pl.PriceLevelExternalId,
                    pl => pl);
            // Unlike the other lookups, customer extenders are not filtered for empty external
            // IDs. A null ExternalID or a duplicate makes ToDictionary throw before the loop,
            // ending this pass.
            var allCustomerExtendersDictionary = _customerExtender.GetAll()
                .ToDictionary(ce => ce.ExternalID,
                    ce => ce);

            foreach (var priceListCustomerMappingDTO in priceListCustomerMappingsDTOs)
            {
                try
                {
                    // Needs both the price level and the customer extender; the extender supplies
                    // the store customer ID used in the link.
                    if (allPriceLevelsDictionary.TryGetValue(priceListCustomerMappingDTO.PriceLevelID,
                            out PriceLevel priceLevel) &&
                        allCustomerExtendersDictionary.TryGetValue(priceListCustomerMappingDTO.CustomerID,
                            out CustomerExtender customer))
                    {
                        // A link is identified by the store customer ID and the price level ID.
                        // The DTO's Order is not part of the match, so an existing link gets its
                        // order overwritten.
                        var existing = allMappings.FirstOrDefault(m =>
                        {
                            return m.CustomerId == customer.NOPCCustomerID
                                   && m.PriceLevelId == priceLevel.Id;
                        });
                        if (existing != null)
                        {
                            await FillPriceLevelCustomerMappingProperties(existing,
                                priceListCustomerMappingDTO,
                                async mapping => await _priceLevelCustomerMappingRepository.UpdateAsync(mapping, true),
                                customer.NOPCCustomerID, priceLevel.Id);
                        }
                        else
                        {
                            var newMapping = new PriceLevelCustomerMapping();
                            await FillPriceLevelCustomerMappingProperties(newMapping,
                                priceListCustomerMappingDTO,
                                async mapping => await _priceLevelCustomerMappingRepository.InsertAsync(mapping,
                                    true),
                                customer.NOPCCustomerID,
                                priceLevel.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error saving Price Level Customer mapping", ex);
                }
            }
        }

        /// <summary>
        /// Fills the link and saves it through the delegate, which is either an update or an insert
        /// depending on the caller; save errors are logged and not rethrown.
        /// </summary>
        private async Task FillPriceLevelCustomerMappingProperties(PriceLevelCustomerMapping mapping,
            PriceLevelCustomerMappingDTO mappingDTO,
            Func<PriceLevelCustomerMapping, Task> saveFunction,
            int nopCustomerId, int priceLevelId)
        {
            // A missing Order becomes 0, so a DTO with Order null and one with Order 0 store the
            // same value.
            mapping.Order = mappingDTO.Order.HasValue ? mappingDTO.Order.Value : 0;
            mapping.CustomerId = nopCustomerId;
            mapping.PriceLevelId = priceLevelId;

            try
            {
                await saveFunction(mapping);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error saving Price Level customer mapping", ex);
            }
        }

        private async Task InsertOrUpdatePriceLevels(
            IEnumerable<PriceLevelDTO> priceLevelsDTOs)
        {
            // Stored price levels keyed by external ID; levels without one are ignored and can
            // never be updated from the envelope.
            var allPriceLevels = _priceLevelRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId))
                .ToDictionary(pl => pl.PriceLevelExternalId,
                    pl => pl);

            foreach (var priceLevelsDTO in priceLevelsDTOs)
            {
                try
                {
                    // A known external ID updates the stored level in place; an unknown one
                    // creates a new level.
                    if (allPriceLevels.TryGetValue(priceLevelsDTO.PriceLevelID, out PriceLevel priceLevel))
                    {
                        await FillPriceLevelProperties(priceLevel, priceLevelsDTO,
                            async priceList => await _priceLevelRepository.UpdateAsync(priceList, true));
                    }
                    else
                    {
                        var newPriceLevel = new PriceLevel();
                        await FillPriceLevelProperties(newPriceLevel, priceLevelsDTO,
                            async priceList => await _priceLevelRepository.InsertAsync(priceList, true));
                        // Registering the new level means a later DTO with the same PriceLevelID
                        // in this envelope updates it instead of inserting a second one. Because
                        // FillPriceLevelProperties swallows save errors, the entry is added even
                        // when the insert failed.
                        allPriceLevels[priceLevelsDTO.PriceLevelID] = newPriceLevel;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error saving Price Level", ex);
                }
            }
        }

        /// <summary>
        /// Copies code, name and external ID from the DTO, then saves through the delegate. Writing
        /// the external ID is what lets the later passes find this level by the ID used in the
        /// envelope.
        /// </summary>
        private async Task FillPriceLevelProperties(PriceLevel priceLevel, PriceLevelDTO priceLevelDTO,
            Func<PriceLevel, Task> saveFunction)
        {
            priceLevel.PriceLevelCode = priceLevelDTO.Code;
            priceLevel.PriceLevelName = priceLevelDTO.Name;
            priceLevel.PriceLevelExternalId = priceLevelDTO.PriceLevelID;

            try
            {
                await saveFunction(priceLevel);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error saving Price Level", ex);
            }
        }
    }
}
