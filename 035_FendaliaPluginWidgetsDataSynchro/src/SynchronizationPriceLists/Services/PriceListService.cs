#nullable enable

using System.Diagnostics;
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Domain;
using Nop.Data;
using Nop.Services.Logging;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Services
{
    /// <summary>
    /// Imports price lists, then customer mappings, then prices; each later step looks up the price
    /// lists saved by the earlier one.
    /// </summary>
    public sealed class PriceListService : IPriceListService
    {
        private readonly IRepository<PriceList> _priceListRepository;
        private readonly IRepository<PriceListCustomerMapping> _priceListCustomerMappingRepository;
        private readonly IRepository<PriceListPrice> _priceListPriceRepository;
        private readonly IRepository<CustomerExtender> _customerExtender;
        private readonly IRepository<ProductExtender> _productRepository;
        private readonly StaticLoggerHelper _logger;

        public PriceListService(
            ILogger logger,
            IRepository<PriceList> priceListRepository,
            IRepository<PriceListCustomerMapping> priceListCustomerMappingRepository,
            IRepository<PriceListPrice> priceListPriceRepository,
            IRepository<ProductExtender> productRepository,
            IRepository<CustomerExtender> customerExtender)
        {
            _logger = new StaticLoggerHelper("SynchroPriceListJobLog");
            _priceListRepository = priceListRepository;
            _priceListCustomerMappingRepository = priceListCustomerMappingRepository;
            _customerExtender = customerExtender;
            _priceListPriceRepository = priceListPriceRepository;
            _productRepository = productRepository;
        }

        /// <summary>
        /// Steps run in this order because mappings and prices resolve price lists by external ID,
        /// so price lists must be written first. A failed record is logged and skipped, and the
        /// envelope still reports success.
        /// </summary>
        public async Task<string> ProcessPriceLists(PriceListEnvelopeDTO envelope)
        {
            var processPriceListsStopWatch = Stopwatch.StartNew();
            // Process PriceLists
            await InsertOrUpdatePriceLists(envelope.PriceLists);

            // Process Price List Customer Mappings
            await InserOrUpdatePriceListsCustomerMappings(envelope.PriceListCustomerMappings);

            // Process Price List Prices
            await InsertOrUpdatePriceListPrices(envelope.PriceListPrices);

            processPriceListsStopWatch.Stop();

            return $"Processed PriceLists, Mappings and Prices to Customer: {processPriceListsStopWatch.Elapsed}";
        }

        private async Task InsertOrUpdatePriceListPrices(IEnumerable<PriceListPriceDTO> priceListPricesDTOs)
        {
            // Records with a null or empty external ID are left out of the lookup. ToDictionary
            // throws on a duplicate key, so two stored rows with the same external ID abort the
            // whole price step before any record is handled.
            var allPrices = _priceListPriceRepository.GetAll()
                .Where(plp => !string.IsNullOrEmpty(plp.PriceListPriceExternalID))
                .ToDictionary(plp => plp.PriceListPriceExternalID, plp => plp);
            var allPriceListsDictionary =  _priceListRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceListExternalId))
                .ToDictionary(pl => pl.PriceListExternalId, pl => pl);
            var allProductsDictionary = _productRepository.GetAll()
                .Where(p => !string.IsNullOrEmpty(p.ExternalID))
                .ToDictionary(p => p.ExternalID, p => p);

            foreach (var priceListPrice in priceListPricesDTOs)
            {
                try
                {
                    // A price whose price list or product is not found by external ID is skipped
                    // silently, with nothing logged.
                    if (allPriceListsDictionary.TryGetValue(priceListPrice.PriceListID, out var priceList) && allProductsDictionary.TryGetValue(priceListPrice.ProductID, out var product))
                    {
                        if (allPrices.TryGetValue(priceListPrice.PriceListPriceID, out var existingPrice))
                            await FillPriceListPriceProperties(existingPrice, priceListPrice, async (price) => await _priceListPriceRepository.UpdateAsync(price), priceList.Id, product.NOPCProductID);
                        else
                        {
                            existingPrice = new PriceListPrice();
                            await FillPriceListPriceProperties(existingPrice, priceListPrice, async (price) => await _priceListPriceRepository.InsertAsync(price), priceList.Id, product.NOPCProductID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error processing Price List Price", ex);
                }
            }
        }

        /// <summary>
        /// The save delegate is awaited, so the try below catches its errors and the save ends
        /// before the next record.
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

        private async Task InserOrUpdatePriceListsCustomerMappings(IEnumerable<PriceListCustomerMappingDTO> priceListCustomerMappingsDTOs)
        {
            var allMappings = _priceListCustomerMappingRepository.GetAll().ToList();
            // Rebuilt here rather than shared, so price lists inserted by the first step are
            // included.
            var allPriceListsDictionary =  _priceListRepository.GetAll()
                .Where(pl => !string.IsNullOrEmpty(pl.PriceListExternalId))
                .ToDictionary(pl => pl.PriceListExternalId, pl => pl);
            // Unlike the other lookups, customers are not filtered by empty external ID, so a null
            // ID throws here and aborts the whole mapping step.
            var allCustomerExtendersDictionary = _customerExtender.GetAll().ToDictionary(ce => ce.ExternalID, ce => ce);
            
            foreach (var priceListCustomerMapping in priceListCustomerMappingsDTOs)
            {
                try
                {
                    if (allPriceListsDictionary.TryGetValue(priceListCustomerMapping.PriceListID, out var priceList) && allCustomerExtendersDictionary.TryGetValue(priceListCustomerMapping.CustomerID, out var customer))
                    {
                        // A mapping is keyed by shop customer ID and price list ID; no external ID
                        // is stored for it. The list is loaded once, so two records for the same
                        // pair in one envelope both end up inserted.
                        var existingMapping = allMappings.FirstOrDefault(m => m.CustomerId == customer.NOPCCustomerID && m.PriceListId == priceList.Id);
                        if (existingMapping != null)
                            await FillPriceListCustomerMappingProperties(existingMapping, priceListCustomerMapping, async (mapping) => await _priceListCustomerMappingRepository.UpdateAsync(mapping), customer.NOPCCustomerID, priceList.Id);
                        else
                        {
                            existingMapping = new PriceListCustomerMapping();
                            await FillPriceListCustomerMappingProperties(existingMapping, priceListCustomerMapping, async (mapping) => await _priceListCustomerMappingRepository.InsertAsync(mapping), customer.NOPCCustomerID, priceList.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error saving Price List Customer mapping", ex);
                }
            }
        }

        private async Task FillPriceListCustomerMappingProperties(PriceListCustomerMapping mapping, PriceListCustomerMappingDTO mappingDTO, Func<PriceListCustomerMapping, Task> saveFunction, int nopCustomerId, int priceListId)
        {
            // A missing order is stored as 0.
            mapping.Order = mappingDTO.Order.HasValue ? mappingDTO.Order.Value : 0;
            mapping.CustomerId = nopCustomerId;
            mapping.PriceListId = priceListId;
            try
            {
                await saveFunction(mapping);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error saving Price List customer mapping", ex);
            }
        }

        /// <summary>
        /// Price lists are matched by code, case-insensitively, not by external ID. A new list is
        /// not added to allPriceLists, so a repeated code in one envelope inserts twice.
        /// </summary>
        private async Task InsertOrUpdatePriceLists(IEnumerable<PriceListDTO> priceListsDTOs)
        {
            var allPriceLists = _priceListRepository.GetAll().ToList();

            foreach (var priceListDTO in priceListsDTOs)
            {
                try
                {
                    // A stored price list with a null code makes Equals throw; that record is
                    // logged and skipped.
                    var existingpriceList = allPriceLists.FirstOrDefault(pl => pl.PriceListCode.Equals(priceListDTO.Code, StringComparison.OrdinalIgnoreCase));
                    if (existingpriceList != null)
                        await FillPriceListProperties(existingpriceList, priceListDTO, async (priceList) => await _priceListRepository.UpdateAsync(priceList));
                    else
                    {
                        existingpriceList = new PriceList();
                        await FillPriceListProperties(existingpriceList, priceListDTO, async (priceList) => await _priceListRepository.InsertAsync(priceList));
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("PriceList error", ex);
                }
            }
        }

        #region Private Methods

        private async Task FillPriceListProperties(PriceList priceList, PriceListDTO priceListDTO, Func<PriceList, Task> saveFunction)
        {
            priceList.PriceListCode = priceListDTO.Code;
            priceList.PriceListName = priceListDTO.Name;
            // The external ID is overwritten on every update; later steps find price lists by this
            // value.
            priceList.PriceListExternalId = priceListDTO.PriceListId;
            priceList.IsDefault = priceListDTO.IsDefault;
            try
            {
                await saveFunction(priceList);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error saving Price List", ex);
            }
        }

        #endregion
    }
}
