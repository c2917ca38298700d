/*
 * Copies price levels and their links from an incoming envelope into the shop database, but only
 * while price list synchronization is switched on in the plugin settings. ProcessPriceLevels runs
 * four passes in a fixed order: price levels, then customer links, then price-level prices, then
 * price-level-to-price-list links. Each pass loads the rows it needs into memory once and matches
 * DTOs by external id. It then updates or inserts one row at a time and saves it at once. Errors
 * are logged per item, so one bad record does not stop the rest of the batch.
 */
using Nop.Services.Logging;
using Nop.Data;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Api.DTOs;
using System.Diagnostics;
using Nop.Services.Configuration;
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services.Interfaces;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services.Implementations;

public sealed class PriceLevelService : IPriceLevelService
{
    private readonly IRepository<PriceLevel> _priceLevelRepository;
    private readonly IRepository<PriceLevelCustomerMapping> _priceLevelCustomerMappingRepository;
    private readonly IRepository<PriceLevelPriceListPriceMapping> _priceLevelPriceRepository;
    private readonly IRepository<PriceListPrice> _priceListPriceRepository;
    /// <summary>
    /// Customer extenders tie an external customer id (ExternalID) to the shop customer id
    /// (NOPCCustomerID) that the customer mappings store.
    /// </summary>
    private readonly IRepository<CustomerExtender> _customerExtender;
    private readonly IRepository<PriceLevelPriceListMapping> _priceLevelPriceListMappingRepository;
    private readonly IRepository<PriceList> _priceListRepository;
    private readonly StaticLoggerHelper _logger;
    private readonly ISettingService _settingService;

    public PriceLevelService(
        ILogger logger,
        IRepository<PriceLevel> priceLevelRepository,
        IRepository<PriceLevelCustomerMapping> priceLevelCustomerMappingRepository,
        IRepository<PriceLevelPriceListPriceMapping> priceLevelPriceRepository,
        IRepository<PriceListPrice> priceListPriceRepository,
        IRepository<CustomerExtender> customerExtender,
        IRepository<PriceLevelPriceListMapping> priceLevelPriceListMappingRepository,
        IRepository<PriceList> priceListRepository,
        ISettingService settingService)
    {
        // All passes log through this helper under a fixed log name.
        _logger = new StaticLoggerHelper("SynchroPriceLevelJobLog");
        _priceLevelRepository = priceLevelRepository;
        _priceLevelCustomerMappingRepository = priceLevelCustomerMappingRepository;
        _priceLevelPriceRepository = priceLevelPriceRepository;
        _priceListPriceRepository = priceListPriceRepository;
        _customerExtender = customerExtender;
        _priceLevelPriceListMappingRepository = priceLevelPriceListMappingRepository;
        _priceListRepository = priceListRepository;
        _settingService = settingService;
    }

    public async Task<string> ProcessPriceLevels(PriceListEnvelopeDTO envelope)
    {
        // Settings are read on every call, so switching synchronization off takes effect on the
        // next envelope without a restart.
        var setting = await _settingService.LoadSettingAsync<DataSynchronizationSettings>();
        if (!setting.SynchronizationPricelistsEnabled)
        {
            // When synchronization is off, nothing is written and the empty string tells the
            // caller no work was done; otherwise the caller gets a message with the elapsed time.
            return string.Empty;
        }

        var stopwatch = Stopwatch.StartNew();

        // Price levels must be saved first, because each later pass reads price levels back from
        // the repository to turn external ids into internal ids; a level new in this envelope is
        // only found if this pass already inserted it.
        await InsertOrUpdatePriceLevels(envelope.PriceLevels);
        await InsertOrUpdatePriceLevelsCustomerMappings(envelope.PriceLevelCustomerMappings);
        await InsertOrUpdatePriceLevelPricesMappings(envelope.PriceLevelPrices);
        // Runs last; this pass only adds missing links and never changes or removes existing ones.
        await InsertOrUpdatePriceLevelPriceListMappings(envelope.PriceLevelPriceListMappings);

        stopwatch.Stop();
        return $"Processed PriceLevels, Customer Mappings and Prices to Customer: {stopwatch.Elapsed}";
    }

    private async Task InsertOrUpdatePriceLevelPriceListMappings(IEnumerable<PriceLevelPriceListMappingDTO> priceLevelPriceListMappings)
    {
        // Existing links are loaded once before the loop and searched by the internal ids of both
        // sides.
        var allMappings = _priceLevelPriceListMappingRepository.GetAll().ToList();

        // Price lists without an external id are left out, since a DTO can only refer to one by
        // that id.
        var allPriceLists = _priceListRepository.GetAll()
            .Where(pl => !string.IsNullOrEmpty(pl.PriceListExternalId))
            .ToDictionary(pl => pl.PriceListExternalId, pl => pl);

        var allPriceLevels = _priceLevelRepository.GetAll()
            .Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId))
            .ToDictionary(pl => pl.PriceLevelExternalId, pl => pl);

        foreach (var dto in priceLevelPriceListMappings)
        {
            try
            {
                // A DTO whose level or price list is unknown is skipped without a log entry.
                if (allPriceLevels.TryGetValue(dto.PriceLevelID, out var existingPriceLevel) &&
                    allPriceLists.TryGetValue(dto.PriceListID, out var existingPriceList))
                {
                    // A link found for the same level and list is left as it is, because the
                    // mapping has no other field to update.
                    var existingMapping = allMappings
                        .FirstOrDefault(m => m.PriceLevelId == existingPriceLevel.Id && m.PriceListId == existingPriceList.Id);
                    if (existingMapping == null)
                    {
                        var mapping = new PriceLevelPriceListMapping
                        {
                            PriceLevelId = existingPriceLevel.Id,
                            PriceListId = existingPriceList.Id
                        };

                        await _priceLevelPriceListMappingRepository.InsertAsync(mapping, true);
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.LogError("Error processing Price Level Price List mapping", exc);
                continue;
            }
        }
    }

    private async Task InsertOrUpdatePriceLevelPricesMappings(IEnumerable<PriceLevelPricePriceListPriceMappingDTO> priceLevelPricesDTOs)
    {
        Dictionary<string, PriceListPrice> allPriceListPrices = new();
        Dictionary<string, PriceLevel> allPriceLevelsDictionary = new();
        // The key is (PriceListPriceId, PriceLevelId). Tuple compares by value, so a tuple built
        // later with the same two ints finds the stored entry. For example, price 12 on level 3 is
        // stored under (12, 3).
        Dictionary<Tuple<int, int>, PriceLevelPriceListPriceMapping> allPriceLevelPriceMappings = new();
        // If loading fails, the dictionaries stay empty, so no DTO matches and the loop below
        // writes nothing.
        try
        {
            allPriceListPrices = _priceListPriceRepository.GetAll()
                .Where(plp => !string.IsNullOrEmpty(plp.PriceListPriceExternalID))
                .ToDictionary(plp => plp.PriceListPriceExternalID, plp => plp);

            allPriceLevelsDictionary = _priceLevelRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId))
                .ToDictionary(pl => pl.PriceLevelExternalId, pl => pl);

            allPriceLevelPriceMappings = _priceLevelPriceRepository.GetAll()
                .ToDictionary(price => Tuple.Create(price.PriceListPriceId, price.PriceLevelId), price => price);
        }
        catch (Exception exc)
        {
            _logger.LogError("Error while fetching data for Price Level Price List price mappings", exc);
        }

        foreach (var priceDTO in priceLevelPricesDTOs)
        {
            try
            {
                if (allPriceListPrices.TryGetValue(priceDTO.PriceListPriceID, out var plp) &&
                    allPriceLevelsDictionary.TryGetValue(priceDTO.PriceLevelID, out var priceLevel))
                {
                    // The tuple must be built in the same order as the keys above (price id first,
                    // level id second), or no existing mapping would be found.
                    var priceMappingTuple = Tuple.Create(plp.Id, priceLevel.Id);
                    // A found mapping gets its Price overwritten; newly inserted mappings are
                    // added to the dictionary, so a repeated pair in one envelope updates the
                    // mapping just inserted.
                    if (allPriceLevelPriceMappings.TryGetValue(priceMappingTuple, out var existingPriceMapping))
                    {
                        await FillPriceLevelPriceMappingProperties(existingPriceMapping, priceDTO,
                            async (mapping) =>
                            {
                                await _priceLevelPriceRepository.UpdateAsync(mapping, true);
                            }, plp.Id, priceLevel.Id);
                        continue;
                    }
                    var newMapping = new PriceLevelPriceListPriceMapping();
                    await FillPriceLevelPriceMappingProperties(newMapping, priceDTO, async (mapping) =>
                    {
                        await _priceLevelPriceRepository.InsertAsync(mapping, true);
                    }, plp.Id, priceLevel.Id);
                    // The fill helper logs and swallows save errors, so the new mapping enters the
                    // dictionary even if its insert failed.
                    allPriceLevelPriceMappings[priceMappingTuple] = newMapping;
                }
            }
            catch (Exception exc)
            {
                _logger.LogError("Error processing Price Level Price List price mapping", exc);
                continue;
            }
        }
    }

    /// <summary>
    /// Sets both internal ids and the price, then hands the row to saveFunction, which decides
    /// between insert and update. A save error is logged here and not rethrown, so the caller's
    /// catch block does not see it.
    /// </summary>
    private async Task FillPriceLevelPriceMappingProperties(
        PriceLevelPriceListPriceMapping mapping,
        PriceLevelPricePriceListPriceMappingDTO priceLevelPriceDTO,
        Func<PriceLevelPriceListPriceMapping, Task> saveFunction,
        int priceListPriceId,
        int priceLevelId)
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
            _logger.LogError("Error saving Price Level Price List price mapping", ex);
        }
    }

    private async Task InsertOrUpdatePriceLevelsCustomerMappings(IEnumerable<PriceLevelCustomerMappingDTO> priceListCustomerMappingsDTOs)
    {
        // Existing customer links are loaded once before the loop.
        var allMappings = _priceLevelCustomerMappingRepository.GetAll().ToList();

        var allPriceLevelsDictionary = _priceLevelRepository.GetAll()
            .Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId))
            .ToDictionary(pl => pl.PriceLevelExternalId, pl => pl);

        // Customer extenders with an empty external id are left out, and when several share an
        // ExternalID only the first one is used.
        var allCustomerExtendersDictionary = _customerExtender.GetAll()
            .Where(ce => !string.IsNullOrEmpty(ce.ExternalID))
            .GroupBy(ce => ce.ExternalID)
            .ToDictionary(g => g.Key, g => g.First());

        foreach (var dto in priceListCustomerMappingsDTOs)
        {
            try
            {
                // dto.CustomerID is the external customer id. It is resolved through the extender
                // to the shop customer id, which is what the mapping stores.
                if (allPriceLevelsDictionary.TryGetValue(dto.PriceLevelID, out var priceLevel) &&
                    allCustomerExtendersDictionary.TryGetValue(dto.CustomerID, out var customer))
                {
                    // A link is identified by the shop customer and the level; when one exists,
                    // only its Order is refreshed.
                    var matchMapping = allMappings
                        .FirstOrDefault(m => m.CustomerId == customer.NOPCCustomerID && m.PriceLevelId == priceLevel.Id);
                    if (matchMapping != null)
                    {
                        await FillPriceLevelCustomerMappingProperties(matchMapping, dto, async (mapping) =>
                        {
                            await _priceLevelCustomerMappingRepository.UpdateAsync(mapping, true);
                        }, customer.NOPCCustomerID, priceLevel.Id);
                        continue;
                    }

                    var mapping = new PriceLevelCustomerMapping();
                    await FillPriceLevelCustomerMappingProperties(mapping, dto, async (mapping) =>
                    {
                        await _priceLevelCustomerMappingRepository.InsertAsync(mapping, true);
                    }, customer.NOPCCustomerID, priceLevel.Id);
                }
                else
                {
                    // Unlike the other passes, an unmatched DTO here is logged at info level with
                    // both external ids.
                    _logger.LogInfo("Not found PriceLevel: " + dto.PriceLevelID + " or Customer: " + dto.CustomerID);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError("Error saving Price Level Customer mapping", exc);
                continue;
            }
        }
    }

    private async Task FillPriceLevelCustomerMappingProperties(
        PriceLevelCustomerMapping mapping,
        PriceLevelCustomerMappingDTO mappingDTO,
        Func<PriceLevelCustomerMapping, Task> saveFunction,
        int nopCustomerId,
        int priceLevelId)
    {
        // A missing Order becomes 0; for example, Order = null gives 0 and Order = 5 gives 5.
        mapping.Order = mappingDTO.Order.HasValue ? mappingDTO.Order.Value : 0;
        mapping.CustomerId = nopCustomerId;
        mapping.PriceLevelId = priceLevelId;
        try
        {
            await saveFunction.Invoke(mapping);
        }
        catch (Exception ex)
        {
            _logger.LogError("Error saving Price Level customer mapping", ex);
        }
    }

    private async Task InsertOrUpdatePriceLevels(IEnumerable<PriceLevelDTO> priceLevelsDTOs)
    {
        // Levels are keyed by external id; levels without one can never be matched and are left
        // out.
        var allPriceLevels = _priceLevelRepository.GetAll()
            .Where(pl => !string.IsNullOrEmpty(pl.PriceLevelExternalId))
            .ToDictionary(pl => pl.PriceLevelExternalId, pl => pl);


        foreach (var dto in priceLevelsDTOs)
        {
            try
            {
                // Matching uses the external id only; a level not yet in the shop is inserted. New
                // levels are added to this dictionary, so a repeated id in one envelope updates
                // the level just inserted.
                if (allPriceLevels.TryGetValue(dto.PriceLevelID, out var priceList))
                {
                    // A known external id overwrites the level's code and name in place.
                    await FillPriceLevelProperties(priceList, dto, async (priceList) =>
                    {
                        await _priceLevelRepository.UpdateAsync(priceList, true);
                    });
                    continue;
                }

                var priceLevel = new PriceLevel();

                await FillPriceLevelProperties(priceLevel, dto, async (priceList) =>
                {
                    await _priceLevelRepository.InsertAsync(priceList, true);
                });
                // Recording the new level under its external id lets a later DTO with the same id
                // in this envelope update it instead of inserting a second row.
                allPriceLevels[dto.PriceLevelID] = priceLevel;
            }
            catch (Exception exc)
            {
                _logger.LogError("Error saving Price Level", exc);
                continue;
            }
        }
    }

    /// <summary>
    /// Copies code, name and external id from the DTO. The external id written back equals the
    /// lookup key, so the same level matches again on the next run. A save error is logged and not
    /// rethrown.
    /// </summary>
    private async Task FillPriceLevelProperties(PriceLevel priceLevel, PriceLevelDTO priceLevelDTO, Func<PriceLevel, Task> saveFunction)
    {
        priceLevel.PriceLevelCode = priceLevelDTO.Code;
        priceLevel.PriceLevelName = priceLevelDTO.Name;
        priceLevel.PriceLevelExternalId = priceLevelDTO.PriceLevelID;
        try
        {
            await saveFunction.Invoke(priceLevel);
        }
        catch (Exception ex)
        {
            _logger.LogError("Error saving Price Level", ex);
            return;
        }
    }
}
