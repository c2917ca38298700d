/*
 * Keeps a product's sale units in step with a sent list, storing each allowed unit as a value
 * under one shared product attribute and its conversion amount in a separate amount table.
 * SetOrUpdateProductUnitsAsync is the entry point. It finds or creates the attribute and then the
 * product's mapping, and only then reads that mapping's values. It matches the values to the sent
 * units by name, inserting or updating each, and deletes the values that were not sent. Last, it
 * leaves one value preselected. Problems are written to the caller's StringBuilder and counted in
 * the returned number instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Services.Helpers;

public class ProductUnitHelper
{
    private readonly IRepository<ProductAttribute> _productAttributeRepository;
    private readonly IRepository<ProductAttributeMapping> _productAttributeMappingRepository;
    private readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;
    private readonly IRepository<ProductAttributeValueUnitBaseAmount> _productAttributeValueUnitBaseAmountRepository;

    /// <summary>
    /// Exact name used to look up the one shared unit attribute; renaming it makes the next run
    /// create a second attribute and new mappings.
    /// </summary>
    private readonly string _unitAttributeName = "Jednotka";
    /// <summary>
    /// Checked against lowercased unit names, so "KG" and "Kilogram" are excluded as well; entries
    /// must stay lowercase to match.
    /// </summary>
    private readonly HashSet<string> _unallowedUnits = new HashSet<string> { "kilogram" , "kg" };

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

    #region Helper Methods
        /// <summary>
        /// Takes the first attribute whose name matches exactly, or inserts one. The caller reads
        /// its Id straight afterwards, so the insert must fill in the Id.
        /// </summary>
        private async Task<ProductAttribute> GetOrCreateUnitAttributeAsync()
        {
            var unitAttribute = await _productAttributeRepository.Table
                .FirstOrDefaultAsync(a => a.Name == _unitAttributeName);

            if (unitAttribute == null)
            {
                unitAttribute = new ProductAttribute
                {
                    Name = _unitAttributeName
                };

                await _productAttributeRepository.InsertAsync(unitAttribute);
            }

            return unitAttribute;
        }

        /// <summary>
        /// Returns the product's mapping to the unit attribute, or creates a required radio-list
        /// mapping. An existing mapping is returned with its settings left as they are.
        /// </summary>
        private async Task<ProductAttributeMapping> GetOrCreateAttributeMappingAsync(int productId, int attributeId)
        {
            var existingMapping = await _productAttributeMappingRepository.Table
                .FirstOrDefaultAsync(m => m.ProductId == productId && m.ProductAttributeId == attributeId);

            if (existingMapping == null)
            {
                existingMapping = new ProductAttributeMapping
                {
                    ProductId = productId,
                    ProductAttributeId = attributeId,
                    AttributeControlTypeId = (int)Nop.Core.Domain.Catalog.AttributeControlType.RadioList,
                    IsRequired = true
                };

                await _productAttributeMappingRepository.InsertAsync(existingMapping);
            }

            return existingMapping;
        }
    #endregion

    /// <summary>
    /// Inserts sent units, updates their conversions, removes units no longer sent, and marks one
    /// value as preselected. Problems go to log, and errorCounter comes back raised by one for each.
    /// </summary>
    public async Task<int> SetOrUpdateProductUnitsAsync(int productId, IEnumerable<UnitDTO> unitDTOs, StringBuilder log, int errorCounter)
    {
        try
        {
            // A null or empty list counts as one error and returns before anything is read or
            // changed, so existing units stay.
            if (unitDTOs == null || !unitDTOs.Any())
            {
                errorCounter++;
                log.AppendLine($"Error: ProductDTO has no units. ProductID: {productId}");
                return errorCounter;
            }

            // Filter out unallowed units
            var validUnitDTOs = unitDTOs.Where(u => !_unallowedUnits.Contains(u.UnitName.ToLower())).ToList();
            // Not counted as an error. For example, sending only "Kg" logs a skip, returns the
            // counter unchanged and keeps the stored units.
            if (!validUnitDTOs.Any())
            {
                log.AppendLine($"All units for ProductID {productId} are unallowed. Skipping..");
                return errorCounter;
            }

            // Create attribute and mapping
            var unitAttribute = await GetOrCreateUnitAttributeAsync();
            // Runs after the attribute call because it needs the attribute's Id. Value lookups
            // need this mapping's Id in turn.
            var attributeMapping = await GetOrCreateAttributeMappingAsync(productId, unitAttribute.Id);

            // Fetch existing attribute values for this product directly from the repository
            var existingProductAttributeValues = _productAttributeValueRepository.Table
                .Where(v => v.ProductAttributeMappingId == attributeMapping.Id)
                .ToList();

            // Create lookups for efficient comparison
            var existingNames = existingProductAttributeValues.Select(v => v.Name).ToHashSet();
            // Names compare case-sensitively here, unlike the lowercase filter above, so "ks" and
            // "Ks" count as different units. The dictionary built next is keyed by value Id; two
            // amount rows for one value make ToDictionary throw, and the catch below counts that.
            var newUnitNames = validUnitDTOs.Select(u => u.UnitName).ToHashSet();

            // Step 1: Fetch all existing UnitBaseAmount records for the product attribute values
            var existingBaseAmounts = _productAttributeValueUnitBaseAmountRepository.Table
                .Where(a => existingProductAttributeValues.Select(v => v.Id).Contains(a.ProductAttributeValueID))
                .ToDictionary(a => a.ProductAttributeValueID, a => a);

            // Step 2: Handle unit insertion and updates
            foreach (var unitDTO in validUnitDTOs)
            {
                ProductAttributeValue attributeValue;

                // A new value sets AssociatedProductId to this same product and starts
                // unpreselected. Its Id, filled in by the insert, becomes the key for the amount
                // row below.
                if (!existingNames.Contains(unitDTO.UnitName))
                {
                    // Insert new attribute value
                    attributeValue = new ProductAttributeValue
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
                else
                {
                    // Takes the first stored value with this name; any other value with the same
                    // name is not touched by this loop.
                    attributeValue = existingProductAttributeValues.First(v => v.Name == unitDTO.UnitName);
                }

                // Handle UnitBaseAmount updates
                if (existingBaseAmounts.TryGetValue(attributeValue.Id, out var existingBaseAmount))
                {
                    // Writes only when the amount changed, so an unchanged unit causes no update.
                    if (existingBaseAmount.AmountPerBasicUnit != unitDTO.AmountPerBasicUnit)
                    {
                        existingBaseAmount.AmountPerBasicUnit = unitDTO.AmountPerBasicUnit;
                        await _productAttributeValueUnitBaseAmountRepository.UpdateAsync(existingBaseAmount);
                    }
                }
                else
                {
                    // If no base amount record exists, insert a new one
                    var newBaseAmount = new ProductAttributeValueUnitBaseAmount
                    {
                        ProductAttributeValueID = attributeValue.Id,
                        AmountPerBasicUnit = unitDTO.AmountPerBasicUnit
                    };
                    // Each newly inserted value ends up here, because the dictionary was filled
                    // before any inserts were made.
                    await _productAttributeValueUnitBaseAmountRepository.InsertAsync(newBaseAmount);
                }
            }

            // Step 3: Handle unit deletion
            foreach (var attributeValue in existingProductAttributeValues)
            {
                // Goes over the snapshot taken before inserting, so values added in this call are
                // never candidates. Example: stored {ks, bal}, sent {ks, m}: bal is deleted and m
                // was inserted above.
                if (!newUnitNames.Contains(attributeValue.Name))
                {
                    // If UnitBaseAmount exists for the attribute value, delete it
                    if (existingBaseAmounts.ContainsKey(attributeValue.Id))
                    {
                        // The amount row is deleted before the value it points to.
                        await _productAttributeValueUnitBaseAmountRepository.DeleteAsync(existingBaseAmounts[attributeValue.Id]);
                    }

                    // Delete the associated attribute value
                    await _productAttributeValueRepository.DeleteAsync(attributeValue);
                    log.AppendLine($"Removed unit {attributeValue.Name} for ProductID {productId}");
                }
            }

            // Step 4: Ensure first attribute value is pre-selected
            var updatedProductAttributeValues = _productAttributeValueRepository.Table
                .Where(v => v.ProductAttributeMappingId == attributeMapping.Id)
                .OrderBy(a => a.Id)
                .ToList();

            // The values are read again after the inserts and deletes. The lowest Id is the oldest
            // surviving value, so an older unit wins over a newly sent one whatever the DTO order.
            // Example: ks with Id 5 and new m with Id 9 gives ks.
            var firstAttributeValue = updatedProductAttributeValues.FirstOrDefault();
            if (firstAttributeValue != null && !firstAttributeValue.IsPreSelected)
            {
                firstAttributeValue.IsPreSelected = true;
                await _productAttributeValueRepository.UpdateAsync(firstAttributeValue);
            }

            // Step 5: Remove IsPreSelected from other attribute values
            var preSelectedAttributes = updatedProductAttributeValues
                .Where(v => v != firstAttributeValue && v.IsPreSelected)
                .ToList();

            // Clears every other preselected value, so when any value remains, exactly one is
            // preselected.
            foreach (var preSelectedAttribute in preSelectedAttributes)
            {
                preSelectedAttribute.IsPreSelected = false;
                await _productAttributeValueRepository.UpdateAsync(preSelectedAttribute);
            }
        }
        catch (Exception ex)
        {
            // Any exception counts as one error whatever step it came from. This method does not
            // undo writes made before the exception.
            errorCounter++;
            log.AppendLine($"Error updating product units. ProductID: {productId}. Exception: {ex.Message} - {ex.StackTrace}");
        }

        // After a successful run the counter comes back as it was passed in.
        return errorCounter;
    }
}
