/*
 * Synchronises ERP price data into the store's tables in four upsert passes: price levels, price
 * level to customer links, per-level prices and price level to price list links.
 * ProcessPriceLevels runs the passes in that fixed order. Each pass reloads what it needs from the
 * repositories, so later passes can see price levels inserted by the first pass. Each pass matches
 * incoming DTOs to stored rows through dictionaries keyed by external IDs. DTOs whose references
 * do not resolve are skipped without a log entry.
 */
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Fendalia.Plugin.Widgets.PriceList.DTOs;
using Fendalia.Plugin.Widgets.PriceList.Domain;
using Nop.Data;
using System.Diagnostics;
using Nop.Services.Logging;

namespace Fendalia.Plugin.Widgets.PriceList.Services
{
    /// <summary>
    /// Keeps no state of its own between calls apart from the injected repositories and logger.
    /// Every pass builds fresh lookup dictionaries from the database.
    /// </summary>
    public sealed class PriceLevelService : IPriceLevelService
    {
        private readonly IRepository<Domain.PriceLevel> _priceLevelRepository;
        private readonly IRepository<PriceLevelCustomerMapping> _priceLevelCustomerMappingRepository;
        private readonly IRepository<PriceLevelPriceListPriceMapping> _priceLevelPriceRepository;
        private readonly IRepository<PriceListPrice> _priceListPriceRepository;
        private readonly IRepository<CustomerExtender> _customerExtender;
        private readonly IRepository<PriceLevelPriceListMapping> _priceLevelPriceListMappingRepository;
        private readonly IRepository<Domain.PriceList> _priceListRepository;
        private readonly ILogger _logger;
        public PriceLevelService(ILogger logger,
            IRepository<Domain.PriceLevel> priceLevelRepository,
            IRepository<PriceLevelCustomerMapping> priceLevelCustomerMappingRepository,
            IRepository<PriceLevelPriceListPriceMapping> priceLevelPriceRepository,
            IRepository<PriceListPrice> priceListPriceRepository,
            IRepository<CustomerExtender> customerExtender,
            IRepository<PriceLevelPriceListMapping> priceLevelPriceListMappingRepository,
            IRepository<Domain.PriceList> priceListRepository
            )
        {
            _logger = logger;
            _priceLevelRepository = priceLevelRepository;
            _priceLevelCustomerMappingRepository = priceLevelCustomerMappingRepository;
            _priceLevelPriceRepository = priceLevelPriceRepository;
            _priceListPriceRepository = priceListPriceRepository;
            _customerExtender = customerExtender;
            _priceLevelPriceListMappingRepository = priceLevelPriceListMappingRepository;
            _priceListRepository = priceListRepository;
        }


        /// <summary>
        /// The order of the awaits matters. The three mapping passes resolve price levels by
        /// external ID, so a level that is new in this envelope must be inserted before them. If
        /// the order changed, mappings to new levels would be skipped.
        /// </summary>
        public async Task<string> ProcessPriceLevels(PriceListEnvelopeDTO envelope)
        {
            var stopwatch = Stopwatch.StartNew();
            await InsertOrUpdatePriceLevels(envelope.PriceLevels);
            await InsertOrUpdatePriceLevelsCustomerMappings(envelope.PriceLevelCustomerMappings);
            await InsertOrUpdatePriceLevelPricesMappings(envelope.PriceLevelPrices);
            await InsertOrUpdatePriceLevelPriceListMappings(envelope.PriceLevelPriceListMappings);
            stopwatch.Stop();
            // Elapsed is formatted as a TimeSpan, for example 00:00:01.2345678, and covers all
            // four passes.
            return $"Processed PriceLevels, Customer Mappings and Prices to Customer: {stopwatch.Elapsed}";
        }
        /// <summary>
        /// Only inserts links. A link that already exists is left as it is, and no link is removed.
        /// A DTO is skipped if either its price level or its price list cannot be found by external
        /// ID.
        /// </summary>
        private async Task InsertOrUpdatePriceLevelPriceListMappings(IEnumerable<PriceLevelPriceListMappingDTO> priceLevelPriceListMappings)
        {
            // This is a snapshot taken before the loop; inserted links are added to it, so a new
            // pair repeated in the batch is inserted once.
            var allMappings = _priceLevelPriceListMappingRepository.GetAll().ToList();


            // Keyed by external ID, so stored price lists must have unique non-empty external IDs,
            // because ToDictionary throws on a duplicate key. Rows with an empty ID are never
            // matched.
            var allPriceLists = _priceListRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceListExternalId))
                .ToDictionary(pl => pl.PriceListExternalId, pl => pl);

            var allPriceLevels = _priceLevelRepository.GetAll()
            .Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId))
            .ToDictionary(pl => pl.PriceLevelExternalId, pl => pl);


            foreach (var mapping in priceLevelPriceListMappings)
            {
                // The DTO IDs are used here as dictionary keys without ToString, unlike the other
                // passes, which convert numeric IDs to their string form first.
                if (allPriceLevels.TryGetValue(mapping.PriceLevelID, out var priceLevel) &&
                    allPriceLists.TryGetValue(mapping.PriceListID, out var priceList))
                {
                    // A linear search over the snapshot for each DTO, matching on internal IDs
                    // rather than external ones.
                    var combination = allMappings?.FirstOrDefault(m => m.PriceLevelId == priceLevel.Id && m.PriceListId == priceList.Id);
                    if (combination is null)
                    {
                        var newMapping = new PriceLevelPriceListMapping
                        {
                            PriceLevelId = priceLevel.Id,
                            PriceListId = priceList.Id
                        };
                        await _priceLevelPriceListMappingRepository.InsertAsync(newMapping);
                        allMappings.Add(newMapping);
                    }
                }
            }
        }
        /// <summary>
        /// Upserts one price per (price list price, price level) pair. Both sides are resolved from
        /// the DTO's IDs by their string form, and DTOs that match neither or only one are skipped.
        /// </summary>
        private async Task InsertOrUpdatePriceLevelPricesMappings(IEnumerable<PriceLevelPricePriceListPriceMappingDTO> priceLevelPricesDTOs)
        {
            var allPriceListPrices = _priceListPriceRepository.GetAll()
                .Where(plp => !string.IsNullOrEmpty(plp.PriceListPriceExternalID))
                .ToDictionary(plp => plp.PriceListPriceExternalID, plp => plp);

            var allPriceLevelsDictionary = _priceLevelRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty((pl.PriceLevelExternalId)))
                .ToDictionary(pl => pl.PriceLevelExternalId, pl => pl);

            // Tuple.Create builds a reference Tuple, which compares by value, so a key rebuilt
            // from the same two ints finds the stored entry. The component order (price list
            // price, level) must match the key built below.
            var allPriceLevelPriceMappings = _priceLevelPriceRepository.GetAll()
                .ToDictionary(price => Tuple.Create(price.PriceListPriceId, price.PriceLevelId), price => price);

            foreach (var p in priceLevelPricesDTOs)
            {
                // For example, a PriceListPriceID of 57 is looked up as "57" against
                // PriceListPriceExternalID.
                if (allPriceListPrices.TryGetValue(p.PriceListPriceID.ToString(), out var currentProduct))
                {
                    if (allPriceLevelsDictionary.TryGetValue(p.PriceLevelID.ToString(), out var currentPriceLevel))
                    {
                        var key = Tuple.Create(currentProduct.Id, currentPriceLevel.Id);
                        // The dictionary is updated after an insert. A pair repeated in the
                        // batch is updated rather than inserted again.
                        if (allPriceLevelPriceMappings.TryGetValue(key, out var currentPriceLevelPrice))
                        {
                            // The stored row keeps its identity, and its price is overwritten with
                            // the DTO's price.
                            await FillPriceLevelPriceMappingProperties(currentPriceLevelPrice, p, async mapping =>
                            {
                                await _priceLevelPriceRepository.UpdateAsync(mapping);
                            }, currentProduct.Id, currentPriceLevel.Id);
                        }
                        else
                        {
                            var newMapping = new PriceLevelPriceListPriceMapping();
                            await FillPriceLevelPriceMappingProperties(newMapping, p, async mapping =>
                            {
                                await _priceLevelPriceRepository.InsertAsync(mapping);
                            }, currentProduct.Id, currentPriceLevel.Id);
                            allPriceLevelPriceMappings[key] = newMapping;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets both foreign keys and the price, then runs the caller's save action. A failing save
        /// is logged and swallowed, so one bad row does not stop the rest of the batch, and the
        /// caller still continues.
        /// </summary>
        private async Task FillPriceLevelPriceMappingProperties(PriceLevelPriceListPriceMapping mapping, PriceLevelPricePriceListPriceMappingDTO priceLevelPriceDTO, Func<PriceLevelPriceListPriceMapping, Task> saveFunction, int priceListPriceId, int priceLevelId)
        {
            mapping.PriceLevelId = priceLevelId;
            mapping.PriceListPriceId = priceListPriceId;
            mapping.Price = priceLevelPriceDTO.Price;
            try
            {
                await saveFunction.Invoke(mapping);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("Error saving Price Level Price List price mapping", ex);
            }
        }
        /// <summary>
        /// Links customers to price levels. Each DTO must resolve both a price level by external ID
        /// and a customer extender by ERP ID. The mapping stores the store's own customer ID taken
        /// from the extender, not the ERP ID.
        /// </summary>
        private async Task InsertOrUpdatePriceLevelsCustomerMappings(IEnumerable<PriceLevelCustomerMappingDTO> priceListCustomerMappingsDTOs)
        {
            var allMappings = _priceLevelCustomerMappingRepository.GetAll().ToList();
            // Built like the level lookup in the other passes. Duplicate non-empty external IDs
            // among stored levels make ToDictionary throw.
            var allPriceLevelsDictionary = _priceLevelRepository.GetAll().Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId)).ToDictionary(pl => pl.PriceLevelExternalId, pl => pl);
            // Empty ERP IDs are left out. When several extenders share an ERP ID, the first one is used.
            var allCustomerExtendersDictionary = _customerExtender.GetAll()
                .Where(ce => !string.IsNullOrEmpty(ce.ExternalERPID))
                .AsEnumerable()
                .GroupBy(ce => ce.ExternalERPID)
                .ToDictionary(g => g.Key, g => g.First());

            foreach (var mappingDTO in priceListCustomerMappingsDTOs)
            {

                if (allPriceLevelsDictionary.TryGetValue(mappingDTO.PriceLevelID.ToString(), out var priceLevel))
                {
                    // For example, a CustomerID of 1001 matches the extender whose ExternalERPID
                    // is "1001". The link is then made with that extender's NOPCCustomerID.
                    if (allCustomerExtendersDictionary.TryGetValue(mappingDTO.CustomerID.ToString(), out CustomerExtender? customer))
                    {

                        // Matching is done on the (customer, level) pair. Inserted mappings are added
                        // to the snapshot, so a pair repeated in the batch updates that mapping.
                        var existingMapping = allMappings
                            .FirstOrDefault(m => m.CustomerId == customer.NOPCCustomerID && m.PriceLevelId == priceLevel.Id);
                        if (existingMapping != null)
                        {
                            // For an existing pair only Order really changes, because the customer
                            // and level IDs written back are the ones just matched.
                            await FillPriceLevelCustomerMappingProperties(existingMapping, mappingDTO, async mapping =>
                            {
                                await _priceLevelCustomerMappingRepository.UpdateAsync(mapping);
                            }, customer.NOPCCustomerID, priceLevel.Id);
                        }
                        else
                        {
                            await FillPriceLevelCustomerMappingProperties(new PriceLevelCustomerMapping(), mappingDTO, async mapping =>
                            {
                                await _priceLevelCustomerMappingRepository.InsertAsync(mapping);
                                // Added inside the save action after the insert, so the snapshot
                                // gains the row only when InsertAsync did not throw.
                                allMappings.Add(mapping);
                            }, customer.NOPCCustomerID, priceLevel.Id);

                        }
                    }
                }
            }
        }
        /// <summary>
        /// A null Order from the DTO is stored as 0. The save action runs inside a try block, so
        /// errors are logged instead of thrown.
        /// </summary>
        private async Task FillPriceLevelCustomerMappingProperties(PriceLevelCustomerMapping mapping, PriceLevelCustomerMappingDTO mappingDTO, Func<PriceLevelCustomerMapping, Task> saveFunction, int nopCustomerId, int priceLevelId)
        {
            mapping.Order = mappingDTO.Order ?? 0;
            mapping.CustomerId = nopCustomerId;
            mapping.PriceLevelId = priceLevelId;
            try
            {
                await saveFunction.Invoke(mapping);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("Error saving Price Level customer mapping", ex);
            }
        }


        /// <summary>
        /// Upserts price levels keyed by the ERP ID as a string. A new ID repeated in the batch is
        /// inserted once and then updated, because the dictionary is refreshed after an insert.
        /// </summary>
        private async Task InsertOrUpdatePriceLevels(IEnumerable<PriceLevelDTO> priceLevelsDTOs)
        {
          
            // Reloaded from the repository each time this pass runs. Levels with an empty external
            // ID are never matched and so cannot be updated here.
            var allPriceLevels = _priceLevelRepository.GetAll().Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId)).ToDictionary(pl => pl.PriceLevelExternalId, pl => pl);

            foreach (var p in priceLevelsDTOs)
            {

                // When the key is missing, TryGetValue leaves currentPriceLevel null, which
                // selects the insert branch.
                allPriceLevels.TryGetValue(p.PriceLevelID.ToString(), out Domain.PriceLevel currentPriceLevel);
                if (currentPriceLevel != null)
                {
                    await FillPriceLevelProperties(currentPriceLevel, p, async priceList =>
                    {
                        await _priceLevelRepository.UpdateAsync(priceList);
                    });
                }
                else
                {
                    var newPriceLevel = new Domain.PriceLevel();

                    await FillPriceLevelProperties(newPriceLevel, p, async priceList =>
                    {
                        await _priceLevelRepository.InsertAsync(priceList);
                    });
                    // The same string key as the lookup above, so a later DTO with the same ID in
                    // this batch updates this object.
                    allPriceLevels[p.PriceLevelID.ToString()] = newPriceLevel;
                }
            }
        }
        /// <summary>
        /// Copies code, name and external ID, then runs the save action. An exception from the save
        /// is logged and not rethrown.
        /// </summary>
        private async Task FillPriceLevelProperties(Domain.PriceLevel priceLevel, PriceLevelDTO priceLevelDTO, Func<Domain.PriceLevel, Task> saveFunction)
        {
            priceLevel.PriceLevelCode = priceLevelDTO.Code;
            priceLevel.PriceLevelName = priceLevelDTO.Name;
            // Written as the string form of the DTO ID so that it matches the keys used by every
            // pass's level lookup.
            priceLevel.PriceLevelExternalId = priceLevelDTO.PriceLevelID.ToString();
            try
            {
                await saveFunction.Invoke(priceLevel);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("Error saving Price Level", ex);
            }
        }
    }
}
