/*
 * Keeps a product's unit options in line with incoming unit data by storing each unit as a value
 * of one shared product attribute, which is attached to the product through a required radio-list
 * mapping. SetOrUpdateProductUnitsAsync drives the work. It filters the units and fetches or
 * creates the attribute and the mapping through the two private helpers. It then inserts or reuses
 * one attribute value per unit name, each with a linked base-amount row, and deletes values whose
 * names no longer arrive. Finally it leaves the lowest-Id value as the only preselected one, and
 * it logs failures through the passed logger instead of throwing them.
 */
using Fendalia.Nop.Utils.Helpers;
using Fendalia.Nop.Utils.Logging;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers;
public class ProductUnitHelper
{
    public ProductUnitHelper(IRepository<ProductAttribute> productAttributeRepository,
        IRepository<ProductAttributeMapping> productAttributeMappingRepository,
        IRepository<ProductAttributeValue> productAttributeValueRepository,
        IRepository<ProductAttributeValueUnitBaseAmount> productAttributeValueUnitBaseAmountRepository)
    {
        _productAttributeRepository = productAttributeRepository;
        _productAttributeMappingRepository = productAttributeMappingRepository;
        _productAttributeValueRepository = productAttributeValueRepository;
        _productAttributeValueUnitBaseAmountRepository = productAttributeValueUnitBaseAmountRepository;
    }

    /// <summary>
    /// Looks up the shared unit attribute by _unitAttributeName and inserts it when it is absent,
    /// so every product's unit mapping points at the same attribute row; the caller reads the
    /// returned entity's Id straight away to build the mapping.
    /// </summary>
    private async Task<ProductAttribute> GetOrCreateUnitAttributeAsync()
    {
        var unitAttribute = await _productAttributeRepository.Table
            .FirstOrDefaultAsync(a => a.Name == _unitAttributeName);

        if (unitAttribute == null)
        {
            unitAttribute = new() { Name = _unitAttributeName };
            await _productAttributeRepository.InsertAsync(unitAttribute);
        }

        return unitAttribute;
    }

    /// <summary>
    /// Finds the product's mapping to the given attribute, or creates one as a required radio list
    /// so that the unit values form a single mandatory choice; repeated calls for the same product
    /// and attribute reuse the first match instead of adding another mapping.
    /// </summary>
    private async Task<ProductAttributeMapping> GetOrCreateAttributeMappingAsync(int productId, int attributeId)
    {
        var existingMapping = await _productAttributeMappingRepository.Table
            .FirstOrDefaultAsync(m => m.ProductId == productId && m.ProductAttributeId == attributeId);

        if (existingMapping == null)
        {
            existingMapping = new()
            {
                ProductId = productId,
                ProductAttributeId = attributeId,
                AttributeControlTypeId = (int)AttributeControlType.RadioList,
                IsRequired = true
            };
            await _productAttributeMappingRepository.InsertAsync(existingMapping);
        }

        return existingMapping;
    }

    /// <summary>
    /// A null or empty unit list is logged as an error and returns before any database access; a
    /// list whose units are all excluded returns in the same way after an error log line.
    /// </summary>
    public async Task SetOrUpdateProductUnitsAsync(int productId, IEnumerable<UnitDTO> unitDTOs, StaticLoggerHelper log, int errorCounter = 0)
    {
        try
        {
            // Validation of incoming data
            if (unitDTOs == null || !unitDTOs.Any())
            {
                errorCounter++;
                log.LogError($"Error: ProductDTO has no units. ProductID: {productId}");
                return;
            }

            // Filter units and check validity
            var validUnitDTOs = unitDTOs.Where(u => !_unallowedUnits.Contains(u.UnitName.ToLower())).ToList();
            if (!validUnitDTOs.Any())
            {
                log.LogError($"All units for ProductID {productId} are unallowed. Skipping..");
                return;
            }

            // Retrieve or create ProductAttribute & ProductAttributeMapping
            var unitAttribute = await GetOrCreateUnitAttributeAsync();
            var attributeMapping = await GetOrCreateAttributeMappingAsync(productId, unitAttribute.Id);

            // Retrieve existing attribute values & base units
            var existingProductAttributeValues = _productAttributeValueRepository.Table
                .Where(v => v.ProductAttributeMappingId == attributeMapping.Id)
                .ToList();

            // existingNames decides whether a unit is inserted or reused, and newUnitNames decides
            // which stored values are deleted later; both use the default ordinal comparison, so
            // "ks" and "Ks" count as two different units.
            var existingNames = existingProductAttributeValues.Select(v => v.Name).ToHashSet();
            var newUnitNames = validUnitDTOs.Select(u => u.UnitName).ToHashSet();

            // Pre-load existing BaseUnit entries (avoiding multiple DB calls)
            var existingBaseAmounts = _productAttributeValueUnitBaseAmountRepository.Table
                .Where(a => existingProductAttributeValues.Select(v => v.Id).Contains(a.ProductAttributeValueID))
                .ToDictionary(a => a.ProductAttributeValueID);

            // Add new attribute values
            foreach (var unitDTO in validUnitDTOs)
            {
                ProductAttributeValue attributeValue;
                if (!existingNames.Contains(unitDTO.UnitName))
                {
                    attributeValue = new()
                    {
                        ProductAttributeMappingId = attributeMapping.Id,
                        Name = unitDTO.UnitName,
                        AssociatedProductId = productId,
                        PriceAdjustment = decimal.Zero,
                        WeightAdjustment = decimal.Zero,
                        Cost = decimal.Zero,
                        IsPreSelected = false
                    };

                    await _productAttributeValueRepository.InsertAsync(attributeValue);
                }
                else attributeValue = existingProductAttributeValues.First(v => v.Name == unitDTO.UnitName);

                // Update BaseUnit or insert if missing
                if (existingBaseAmounts.TryGetValue(attributeValue.Id, out var existingBaseAmount))
                {
                    // A missing AmountPerBasicUnit falls back to 1 in both branches; for example,
                    // an incoming 2.5 over a stored 1 rewrites the row, while equal amounts skip
                    // the write.
                    if (existingBaseAmount.AmountPerBasicUnit != unitDTO.AmountPerBasicUnit)
                    {
                        existingBaseAmount.AmountPerBasicUnit = unitDTO.AmountPerBasicUnit ?? decimal.One;
                        await _productAttributeValueUnitBaseAmountRepository.UpdateAsync(existingBaseAmount);
                    }
                }
                else
                {
                    await _productAttributeValueUnitBaseAmountRepository.InsertAsync(new ProductAttributeValueUnitBaseAmount()
                    {
                        ProductAttributeValueID = attributeValue.Id,
                        AmountPerBasicUnit = unitDTO.AmountPerBasicUnit ?? decimal.One
                    });
                }
            }

            // Remove outdated attribute values
            foreach (var attributeValue in existingProductAttributeValues)
            {
                // The base-amount row is deleted before its attribute value so that no row is left
                // pointing at a removed value.
                if (!newUnitNames.Contains(attributeValue.Name))
                {
                    // Remove linked BaseUnit data before deleting
                    if (existingBaseAmounts.ContainsKey(attributeValue.Id))
                    {
                        await _productAttributeValueUnitBaseAmountRepository.DeleteAsync(existingBaseAmounts[attributeValue.Id]);
                    }

                    // Remove the attribute value itself
                    await _productAttributeValueRepository.DeleteAsync(attributeValue);
                    log.LogInfo($"Removed unit {attributeValue.Name} for ProductID {productId}");
                }
            }

            // Ensure only one pre-selected unit
            var updatedProductAttributeValues = _productAttributeValueRepository.Table
                .Where(v => v.ProductAttributeMappingId == attributeMapping.Id)
                .OrderBy(a => a.Id)
                .ToList();

            var firstAttributeValue = updatedProductAttributeValues.FirstOrDefault();

            if (firstAttributeValue != null && !firstAttributeValue.IsPreSelected)
            {
                firstAttributeValue.IsPreSelected = true;
                await _productAttributeValueRepository.UpdateAsync(firstAttributeValue);
            }

            // Remove pre-selection from other units
            var toUpdate = updatedProductAttributeValues
                .Where(v => v != firstAttributeValue && v.IsPreSelected)
                .ToList();

            foreach (var attr in toUpdate)
            {
                attr.IsPreSelected = false;
                await _productAttributeValueRepository.UpdateAsync(attr);
            }
        }
        catch (Exception e)
        {
            // Any exception logs its message and stack trace and ends processing for this product;
            // changes already saved by earlier steps stay in place.
            errorCounter++;
            log.LogError($"Error updating product units. ProductID: {productId}. Exception: {e.Message} - {e.StackTrace}");
        }
    }

    private readonly IRepository<ProductAttribute> _productAttributeRepository;
    private readonly IRepository<ProductAttributeMapping> _productAttributeMappingRepository;
    private readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;
    private readonly IRepository<ProductAttributeValueUnitBaseAmount> _productAttributeValueUnitBaseAmountRepository;

    /// <summary>
    /// The name used to find or create the single shared unit attribute; if it changes, the next
    /// run creates a new attribute and new mappings beside the old ones.
    /// </summary>
    private readonly string _unitAttributeName = "Jednotka";

    /// <summary>
    /// Entries are lowercase because they are matched against lowercased unit names.
    /// </summary>
    private readonly HashSet<string> _unallowedUnits = new() { "kilogram", "kg" };
}
