/*
 * Fills an empty shipping-option table with eight default rows, four for CZ and four for SK,
 * covering pickup-point or box delivery and address delivery in several weight tiers. SeedAsync
 * queries the repository once for existing rows and, only if none exist, inserts the whole list in
 * one InsertAsync call. Each row carries a weight cap, an order-total cap, a target country, a
 * price and a size formula. The formulas use the placeholder syntax that
 * ShippingDimensionHelper.EvaluateFormula fills with sizes in meters.
 */
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Data;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Directory;

namespace Fendalia.Plugin.Shipping.PPL.Services.Helpers;

/// <summary>
/// Needs only the option repository. Once the table holds any row, repeated calls to SeedAsync
/// insert nothing.
/// </summary>
public class ShippingOptionSeeder
{
    private readonly IRepository<PPLShippingOption> _shippingOptionRepository;

    public ShippingOptionSeeder(IRepository<PPLShippingOption> shippingOptionRepository)
    {
        _shippingOptionRepository = shippingOptionRepository;
    }

    public async Task SeedAsync()
    {
        // The weight caps are shared by several rows. The 5 kg cap feeds the CZ and SK pickup rows
        // and the CZ address row. The 20 kg cap feeds the two larger pickup rows, and the 2 kg cap
        // only the SK address row. The 31.5 kg tier is written inline.
        int capacityKg = 5;
        // The order-total caps are plain numbers with no currency conversion here. 20000 is used
        // by the CZ pickup rows, and 100000 by the SK pickup rows and the SK 31.5 kg row. 50000
        // goes to the CZ address rows and the SK 2 kg address row.
        int priceCZK = 20000;
        int priceSK = 100000;
        int capacityKgExtra = 20;
        int priceCZKExtra = 50000;

        int capacityKgAddr = 2;

        // Any existing row, even a disabled or edited one, stops the seed entirely. Rows are never
        // compared or merged, so deleted defaults do not come back while other rows remain.
        var any = await _shippingOptionRepository.Table.AnyAsync();
        if (any)
        {
            return;
        }

        // Pickup rows set PickupPoint and AllowBoxDelivery to true; address rows set PickupPoint
        // to false and leave AllowBoxDelivery at its default. MinWeight and MinOrderTotal are null
        // in every row, leaving only upper bounds. DisplayOrder gives the CZ and SK rows of each
        // tier the same value, 1 to 4.
        var options = new List<PPLShippingOption>
        {
            new PPLShippingOption
            {
                // Under the CZ 5 kg formula, a box of 0.5 × 0.4 × 0.5 m stays within the 0.6 side
                // limit and has volume 0.1, under 0.11, so it qualifies. A 0.7 m side fails
                // whatever the volume. The SK pickup rows check only the longest side, against
                // 0.8. The CZ 20 kg and all address rows allow 1.2 and 0.43.
                InternalName = "CZ - výdejní místa a boxy (do 5kg)",
                PublicName = "PPL - výdejní místa a boxy (CZ)",
                PublicDescription = "Doručení na výdejní místo nebo box.",
                Enabled = true,
                PickupPoint = true,
                AllowBoxDelivery = true,
                DisplayOrder = 1,
                MinWeight = null,
                MaxWeight = capacityKg,
                AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 0.6 AND ({WIDTH} * {HEIGHT} * {LENGTH}) <= 0.11",
                MinOrderTotal = null,
                MaxOrderTotal = priceCZK,
                TargetCountryIso2 = "CZ",
                Price = 75
            },
            new PPLShippingOption
            {
                InternalName = "SK - výdejní místa a boxy (do 5kg)",
                PublicName = "PPL - výdejní místa a boxy (SK)",
                PublicDescription = "Doručení na výdejní místo nebo box.",
                Enabled = true,
                PickupPoint = true,
                AllowBoxDelivery = true,
                DisplayOrder = 1,
                MinWeight = null,
                MaxWeight = capacityKg,
                AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 0.8",
                MinOrderTotal = null,
                MaxOrderTotal = priceSK,
                TargetCountryIso2 = "SK",
                Price = 101
            },
            new PPLShippingOption
            {
                InternalName = "CZ - výdejní místa a boxy (do 20kg)",
                PublicName = "PPL - výdejní místa a boxy (CZ)",
                PublicDescription = "Nadměrné doručení na výdejní místo nebo box.",
                Enabled = true,
                PickupPoint = true,
                AllowBoxDelivery = true,
                DisplayOrder = 2,
                MinWeight = null,
                MaxWeight = capacityKgExtra,
                AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 1.2 AND ({WIDTH} * {HEIGHT} * {LENGTH}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = priceCZK,
                TargetCountryIso2 = "CZ",
                Price = 335
            },
            new PPLShippingOption
            {
                InternalName = "SK - výdejní místa a boxy (do 20kg)",
                PublicName = "PPL - výdejní místa a boxy (SK)",
                PublicDescription = "Nadměrné doručení na výdejní místo nebo box.",
                Enabled = true,
                PickupPoint = true,
                AllowBoxDelivery = true,
                DisplayOrder = 2,
                MinWeight = null,
                MaxWeight = capacityKgExtra,
                AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 0.8",
                MinOrderTotal = null,
                MaxOrderTotal = priceSK,
                TargetCountryIso2 = "SK",
                Price = 283
            },
            new PPLShippingOption
            {
                InternalName = "CZ - balík na adresu (do 5kg)",
                PublicName = "PPL - balík na adresu (CZ)",
                PublicDescription = "Doručení balíku na uvedenou adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 3,
                MinWeight = null,
                MaxWeight = capacityKg,
                AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 1.2 AND ({WIDTH} * {HEIGHT} * {LENGTH}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = priceCZKExtra,
                TargetCountryIso2 = "CZ",
                Price = 212
            },
            new PPLShippingOption
            {
                InternalName = "SK - balík na adresu (do 2kg)",
                PublicName = "PPL - balík na adresu (SK)",
                PublicDescription = "Doručení balíku na uvedenou adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 3,
                MinWeight = null,
                MaxWeight = capacityKgAddr,
                AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 1.2 AND ({WIDTH} * {HEIGHT} * {LENGTH}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = priceCZKExtra,
                TargetCountryIso2 = "SK",
                Price = 277
            },
            new PPLShippingOption
            {
                InternalName = "CZ - maximální balík na adresu (do 31,5kg)",
                PublicName = "PPL - maximální balík na adresu (CZ)",
                PublicDescription = "Doručení velkého balíku na adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 4,
                MinWeight = null,
                MaxWeight = 31.5m,
                AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 1.2 AND ({WIDTH} * {HEIGHT} * {LENGTH}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = priceCZKExtra,
                TargetCountryIso2 = "CZ",
                Price = 434
            },
            new PPLShippingOption
            {
                InternalName = "SK - maximální balík na adresu (do 31,5kg)",
                PublicName = "PPL - maximální balík na adresu (SK)",
                PublicDescription = "Doručení velkého balíku na adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 4,
                MinWeight = null,
                MaxWeight = 31.5m,
                AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 1.2 AND ({WIDTH} * {HEIGHT} * {LENGTH}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = priceSK,
                TargetCountryIso2 = "SK",
                Price = 713
            }
        };

        // Insert all at once
        await _shippingOptionRepository.InsertAsync(options);
    }
}
