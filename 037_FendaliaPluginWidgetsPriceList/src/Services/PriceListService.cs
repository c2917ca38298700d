/*
 * Imports an ERP price envelope into the plugin's price tables, translating ERP ids into
 * nopCommerce ids along the way. ProcessPriceLists runs three passes in a fixed order: lists, then
 * customer-to-list mappings, then per-product prices. Each pass first loads the stored rows into
 * memory, matches each DTO against them, and hands the entity to a Fill helper that copies the DTO
 * fields and calls an update or insert delegate. A failed save is logged and the loop moves on, so
 * one bad row does not stop the rest of the import.
 */
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Fendalia.Plugin.Widgets.PriceList.Domain;
using Fendalia.Plugin.Widgets.PriceList.DTOs;
using Nop.Data;
using Nop.Services.Logging;
using System.Diagnostics;

namespace Fendalia.Plugin.Widgets.PriceList.Services;

public sealed class PriceListService : IPriceListService
{
    private readonly IRepository<Domain.PriceList> _priceListRepository;
    private readonly IRepository<Domain.PriceListCustomerMapping> _priceListCustomerMappingRepository;
    private readonly IRepository<Domain.PriceListPrice> _priceListPriceRepository;
    /// <summary>
    /// Extender rows link an ERP id (ExternalERPID) to a nopCommerce id (NOPCCustomerID,
    /// NOPCProductID), which is what stored mappings and prices reference.
    /// </summary>
    private readonly IRepository<CustomerExtender> _customerExtender;
    private readonly IRepository<ProductExtender> _productRepository;
    private readonly ILogger _logger;

    public PriceListService(
        ILogger logger,
        IRepository<Domain.PriceList> priceListRepository,
        IRepository<Domain.PriceListCustomerMapping> priceListCustomerMappingRepository,
        IRepository<Domain.PriceListPrice> priceListPriceRepository,
        IRepository<ProductExtender> productRepository,
        IRepository<CustomerExtender> customerExtender)
    {
        _logger = logger;
        _priceListRepository = priceListRepository;
        _priceListCustomerMappingRepository = priceListCustomerMappingRepository;
        _customerExtender = customerExtender;
        _priceListPriceRepository = priceListPriceRepository;
        _productRepository = productRepository;
    }

    /// <summary>
    /// The envelope and each of its three collections must be non-null, because each pass
    /// enumerates its collection directly.
    /// </summary>
    public async Task<string> ProcessPriceLists(PriceListEnvelopeDTO envelope)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();

        // Lists must be saved first, because the later passes build their list dictionaries from
        // the repository and would not find newly inserted lists otherwise.
        await InsertOrUpdatePriceLists(envelope.PriceLists);

        await InserOrUpdatePriceListsCustomerMappings(envelope.PriceListCustomerMappings);

        await InsertOrUpdatePriceListPrices(envelope.PriceListPrices);

        stopwatch.Stop();

        // The message reports only elapsed time; it is returned even when individual saves failed
        // and were only logged.
        return $"Processed PriceLists, Mappings and Prices to Customer: {stopwatch.Elapsed}";
    }

    private async Task InsertOrUpdatePriceListPrices(IEnumerable<PriceListPriceDTO> priceListPricesDTOs)
    {
        // ToDictionary throws on a repeated key, so two stored rows sharing an external id abort
        // this pass, and rows with no external id can never be matched.
        var allPrices = _priceListPriceRepository.GetAll()
            .Where(plp => !string.IsNullOrEmpty(plp.PriceListPriceExternalID))
            .ToDictionary(plp => plp.PriceListPriceExternalID, plp => plp);

        var allPriceListsDictionary = _priceListRepository.GetAll()
            .Where(pl => !string.IsNullOrEmpty(pl.PriceListExternalId))
            .ToDictionary(pl => pl.PriceListExternalId, pl => pl);

        var allProductsDictionary = _productRepository.GetAll()
            .Where(p => !string.IsNullOrEmpty(p.ExternalERPID))
            .ToDictionary(p => p.ExternalERPID, p => p);

        foreach (var priceListPriceDTO in priceListPricesDTOs)
        {
            // DTO ids are matched as strings, so PriceListID 42 looks up "42"; a DTO whose list or
            // product is unknown is skipped without logging.
            if (allPriceListsDictionary.TryGetValue(priceListPriceDTO.PriceListID.ToString(), out var priceList))
            {
                if (allProductsDictionary.TryGetValue(priceListPriceDTO.ProductID.ToString(), out var product))
                {
                    if (allPrices.TryGetValue(priceListPriceDTO.PriceListPriceID.ToString(), out var existingPrice))
                    {
                        // The product id saved is the nopCommerce id taken from the extender, not
                        // the ERP product id carried in the DTO.
                        await FillPriceListPriceProperties(existingPrice, priceListPriceDTO, async price => { await _priceListPriceRepository.UpdateAsync(price); }, existingPrice.PriceListId, product.NOPCProductID);
                    }
                    else
                    {
                        var newPriceListPrice = new Domain.PriceListPrice();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Overwrites the four fields before saving, so the entity stays modified in memory even if the
    /// save then fails.
    /// </summary>
    private async Task FillPriceListPriceProperties(Fendalia.Plugin.Widgets.PriceList.Domain.PriceListPrice existingPrice, PriceListPriceDTO priceDTO, Func<Fendalia.Plugin.Widgets.PriceList.Domain.PriceListPrice, Task> saveFunction, int priceListId, int existingProductId)
    {
        existingPrice.PriceListId = priceListId;
        existingPrice.ProductId = existingProductId;
        existingPrice.Price = priceDTO.Price;
        // Rewriting the external id keeps it equal to the key this row is matched by on the next
        // import.
        existingPrice.PriceListPriceExternalID = priceDTO.PriceListPriceID.ToString();

        try
        {
            await saveFunction(existingPrice);
        }
        catch (Exception ex)
        {
            // The exception is logged rather than rethrown, so the caller's loop continues with
            // the next DTO.
            await _logger.ErrorAsync("Error saving Price List Price", ex);
        }
    }

    private async Task InserOrUpdatePriceListsCustomerMappings(IEnumerable<PriceListCustomerMappingDTO> priceListCustomerMappingsDTOs)
    {
        // Existing mappings are loaded once before the loop. Rows inserted during this run are
        // added to the list, so a repeated customer/list pair in one envelope updates that row.
        var allMappings = _priceListCustomerMappingRepository.GetAll().ToList();

        var allPriceListsDictionary = _priceListRepository.GetAll()
            .Where(pl => !string.IsNullOrEmpty(pl.PriceListExternalId))
            .ToDictionary(pl => pl.PriceListExternalId, pl => pl);

        // Customers are keyed by ERP id; as with the lists, a duplicate ExternalERPID among stored
        // extenders throws here.
        var allCustomerExtendersDictionary = _customerExtender.GetAll()
            .Where(ce => !string.IsNullOrEmpty(ce.ExternalERPID))
            .ToDictionary(ce => ce.ExternalERPID, ce => ce);

        foreach (var priceListMappingDTO in priceListCustomerMappingsDTOs)
        {
            if (allPriceListsDictionary.TryGetValue(priceListMappingDTO.PriceListID.ToString(), out var priceList))
            {
                if (allCustomerExtendersDictionary.TryGetValue(priceListMappingDTO.CustomerID.ToString(), out var customer))
                {
                    // A mapping is identified by the nopCommerce customer id and list id pair; the
                    // list is scanned linearly for every DTO.
                    var existingMapping = allMappings.FirstOrDefault(m => m.CustomerId == customer.NOPCCustomerID && m.PriceListId == priceList.Id);
                    if (existingMapping != null)
                    {
                        await FillPriceListCustomerMappingProperties(existingMapping, priceListMappingDTO, async mapping => { await _priceListCustomerMappingRepository.UpdateAsync(mapping); }, customer.NOPCCustomerID, priceList.Id);
                    }
                    else
                    {
                        // The new mapping joins allMappings only after InsertAsync returns, so if
                        // the insert throws, a later DTO with the same pair attempts another
                        // insert.
                        await FillPriceListCustomerMappingProperties(new Domain.PriceListCustomerMapping(), priceListMappingDTO, async mapping => { await _priceListCustomerMappingRepository.InsertAsync(mapping); allMappings.Add(mapping); }, customer.NOPCCustomerID, priceList.Id);
                    }
                }
            }
        }
    }

    private async Task FillPriceListCustomerMappingProperties(Fendalia.Plugin.Widgets.PriceList.Domain.PriceListCustomerMapping mapping, PriceListCustomerMappingDTO mappingDTO, Func<Fendalia.Plugin.Widgets.PriceList.Domain.PriceListCustomerMapping, Task> saveFunction, int nopCustomerId, int priceListId)
    {
        // A missing Order is stored as 0, for example null gives 0 and 3 gives 3.
        mapping.Order = mappingDTO.Order.HasValue ? mappingDTO.Order.Value : 0;
        mapping.CustomerId = nopCustomerId;
        mapping.PriceListId = priceListId;

        try
        {
            await saveFunction(mapping);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("Error saving Price List customer mapping", ex);
        }
    }

    private async Task InsertOrUpdatePriceLists(IEnumerable<PriceListDTO> priceListsDTOs)
    {
        // Stored lists are matched by code, ignoring case, and otherwise by external id. This means a
        // list whose ERP id changed is updated in place and takes the new external id.
        var allPriceLists = _priceListRepository.GetAll().ToList();

        foreach (var priceListDTO in priceListsDTOs)
        {
            // Example: a stored list with code "RETAIL" and external id "7" matches a DTO with
            // Code "retail" and PriceListId 9, and then gets "9" as its external id.
            var existingPriceList = allPriceLists.FirstOrDefault(pl => pl.PriceListCode.Equals(priceListDTO.Code, StringComparison.OrdinalIgnoreCase))
                ?? allPriceLists.FirstOrDefault(pl => pl.PriceListExternalId == priceListDTO.PriceListId.ToString());
            if (existingPriceList != null)
            {
                await FillPriceListProperties(existingPriceList, priceListDTO, async priceList => { await _priceListRepository.UpdateAsync(priceList); });
            }
            else
            {
                var newPriceList = new Domain.PriceList();

                // Adding the inserted list to allPriceLists lets a later DTO with the same code in
                // this envelope update it instead of inserting a second row.
                await FillPriceListProperties(newPriceList, priceListDTO, async priceList => { await _priceListRepository.InsertAsync(priceList); allPriceLists.Add(priceList); });
            }
        }
    }

    private async Task FillPriceListProperties(Domain.PriceList priceList, PriceListDTO priceListDTO, Func<Domain.PriceList, Task> saveFunction)
    {
        priceList.PriceListCode = priceListDTO.Code;
        priceList.PriceListName = priceListDTO.Name;
        priceList.PriceListExternalId = priceListDTO.PriceListId.ToString();
        // The flag is copied for this list only; other lists keep their IsDefault values, and the
        // calculation service takes whichever flagged list its query returns first.
        priceList.IsDefault = priceListDTO.IsDefault;

        try
        {
            await saveFunction(priceList);
        }
        catch (Exception ex)
        {
            // Logged and swallowed as in the other Fill helpers, so a failed list save still lets
            // the mapping and price passes run.
            await _logger.ErrorAsync("Error saving Price List", ex);
        }
    }
}
