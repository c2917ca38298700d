/*
 * Fills an empty shipping option table with eight default PPL options, four for CZ and four for
 * SK: pickup points and boxes up to 5 kg and up to 20 kg, home delivery, and oversized home
 * delivery. Each option carries its weight cap, order total cap, dimension formula, target country
 * and price. SeedAsync writes them all in one insert. It does nothing once the table holds any
 * row, so a second run never overwrites options that admins have edited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.PPL.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using Nop.Services.Plugins;
using Nop.Data.Extensions;
using Nop.Core;
using System.Linq;

namespace Fendalia.Plugin.Shipping.PPL.Helpers;

/// <summary>
/// Needs only the shipping option repository, which it receives through its constructor.
/// </summary>
public class ShippingOptionSeeder
{
    private readonly IRepository<PPLShippingOption> _shippingOptionRepository;

    public ShippingOptionSeeder(IRepository<PPLShippingOption> shippingOptionRepository)
    {
        _shippingOptionRepository = shippingOptionRepository;
    }

    /// <summary>
    /// The caps and prices are fixed in this method, so changing a default means editing this list,
    /// and the change only takes effect on an empty table.
    /// </summary>
    public async Task SeedAsync()
    {
        // Int caps such as 5 and 20 convert implicitly to the nullable decimal MaxWeight. The 31.5
        // caps need the m suffix, since a double literal has no implicit conversion to decimal.
        var CZ_PO5_MAX_WEIGHT_KG = 5;
        var CZ_PO20_MAX_WEIGHT_KG = 20;
        // Order total caps are 20000 for the CZ pickup options, 50000 for CZ home delivery, and
        // 100000 for the SK pickup and oversized options.
        var CZ_PO_MAX_ORDER_TOTAL = 20000M;
        var CZ_PP5_MAX_WEIGHT_KG = 31.5m;
        var CZ_BOX_MAX_ORDER_TOTAL = 50000M;
        var SK_PO5_MAX_WEIGHT_KG = 5;
        var SK_PO20_MAX_WEIGHT_KG = 20;
        // The SK home delivery cap is 2 kg, below the 5 kg cap of the CZ home option.
        var SK_BOX_MAX_WEIGHT_KG = 2;
        var SK_PP5_MAX_WEIGHT_KG = 31.5m;
        var SK_BOX_MAX_ORDER_TOTAL = 100000M;

        
        // Any existing row stops the whole seed. Running it twice therefore inserts no duplicates,
        // and a table holding only some of these options is not completed.
        if (await _shippingOptionRepository.Table.AnyAsync()) return;

        // CZ and SK entries share DisplayOrder values 1 to 4, so the same tier holds the same
        // position in both countries. Every entry sets Enabled to true over the entity's false
        // default, and the home delivery entries leave AllowBoxDelivery at its false default.
        var options = new List<PPLShippingOption>
        {
            // 🇨🇿 CZ – Pickup points and boxes (≤5kg)
            new ()
            {
                // Doubled braces in the interpolated formula strings yield literal {WIDTH},
                // {HEIGHT} and {LENGTH} placeholders. For this first CZ option, sides of 0.5, 0.4
                // and 0.5 give a MAX of 0.5, which is at most 0.6, and a product of 0.1, which is
                // at most 0.11, so both terms hold. Sides of 0.7, 0.3 and 0.3 fail the MAX term.
                // The SK pickup options carry only a MAX term, with a limit of 0.8.
                InternalName = "CZ - výdejní místa a boxy (do 5kg)",
                PublicName = "PPL - výdejní místa a boxy (CZ)",
                PublicDescription = "Doručení na výdejní místo nebo box.",
                Enabled = true,
                PickupPoint = true,
                AllowBoxDelivery = true,
                DisplayOrder = 1,
                MinWeight = null,
                MaxWeight = CZ_PO5_MAX_WEIGHT_KG,
                AllowedDimensionsFormula = $"MAX({{WIDTH}},{{HEIGHT}},{{LENGTH}}) <= 0.6 AND ({{WIDTH}} * {{HEIGHT}} * {{LENGTH}}) <= 0.11",
                MinOrderTotal = null,
                MaxOrderTotal = CZ_PO_MAX_ORDER_TOTAL,
                TargetCountryIso2 = "CZ",
                Price = 75
            },

            // 🇸🇰 SK – Pickup points and boxes (≤5kg)
            new ()
            {
                InternalName = "SK - výdejní místa a boxy (do 5kg)",
                PublicName = "PPL - výdejní místa a boxy (SK)",
                PublicDescription = "Doručení na výdejní místo nebo box.",
                Enabled = true,
                PickupPoint = true,
                AllowBoxDelivery = true,
                DisplayOrder = 1,
                MinWeight = null,
                MaxWeight = SK_PO5_MAX_WEIGHT_KG,
                AllowedDimensionsFormula = $"MAX({{WIDTH}},{{HEIGHT}},{{LENGTH}}) <= 0.8",
                MinOrderTotal = null,
                MaxOrderTotal = SK_BOX_MAX_ORDER_TOTAL,
                TargetCountryIso2 = "SK",
                Price = 101
            },

            // 🇨🇿 CZ – Pickup points and boxes (≤20kg)
            new ()
            {
                InternalName = "CZ - výdejní místa a boxy (do 20kg)",
                PublicName = "PPL - výdejní místa a boxy (CZ)",
                PublicDescription = "Nadměrné doručení na výdejní místo nebo box.",
                Enabled = true,
                PickupPoint = true,
                AllowBoxDelivery = true,
                DisplayOrder = 2,
                MinWeight = null,
                MaxWeight = CZ_PO20_MAX_WEIGHT_KG,
                AllowedDimensionsFormula = $"MAX({{WIDTH}},{{HEIGHT}},{{LENGTH}}) <= 1.2 AND ({{WIDTH}} * {{HEIGHT}} * {{LENGTH}}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = CZ_PO_MAX_ORDER_TOTAL,
                TargetCountryIso2 = "CZ",
                Price = 335
            },

            // 🇸🇰 SK – Pickup points and boxes (≤20kg)
            new ()
            {
                InternalName = "SK - výdejní místa a boxy (do 20kg)",
                PublicName = "PPL - výdejní místa a boxy (SK)",
                PublicDescription = "Nadměrné doručení na výdejní místo nebo box.",
                Enabled = true,
                PickupPoint = true,
                AllowBoxDelivery = true,
                DisplayOrder = 2,
                MinWeight = null,
                MaxWeight = SK_PO20_MAX_WEIGHT_KG,
                AllowedDimensionsFormula = $"MAX({{WIDTH}},{{HEIGHT}},{{LENGTH}}) <= 0.8",
                MinOrderTotal = null,
                MaxOrderTotal = SK_BOX_MAX_ORDER_TOTAL,
                TargetCountryIso2 = "SK",
                Price = 283
            },

            // 🇨🇿 CZ – Home delivery (≤5kg)
            new ()
            {
                InternalName = "CZ - balík na adresu (do 5kg)",
                PublicName = "PPL - balík na adresu (CZ)",
                PublicDescription = "Doručení balíku na uvedenou adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 3,
                MinWeight = null,
                MaxWeight = CZ_PO5_MAX_WEIGHT_KG,
                AllowedDimensionsFormula = $"MAX({{WIDTH}},{{HEIGHT}},{{LENGTH}}) <= 1.2 AND ({{WIDTH}} * {{HEIGHT}} * {{LENGTH}}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = CZ_BOX_MAX_ORDER_TOTAL,
                TargetCountryIso2 = "CZ",
                Price = 212
            },

            // 🇸🇰 SK – Home delivery (≤2kg)
            new ()
            {
                InternalName = "SK - balík na adresu (do 2kg)",
                PublicName = "PPL - balík na adresu (SK)",
                PublicDescription = "Doručení balíku na uvedenou adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 3,
                MinWeight = null,
                MaxWeight = SK_BOX_MAX_WEIGHT_KG,
                AllowedDimensionsFormula = $"MAX({{WIDTH}},{{HEIGHT}},{{LENGTH}}) <= 1.2 AND ({{WIDTH}} * {{HEIGHT}} * {{LENGTH}}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = CZ_BOX_MAX_ORDER_TOTAL,
                TargetCountryIso2 = "SK",
                Price = 277
            },

            // 🇨🇿 CZ – Oversized (≤31.5kg)
            new ()
            {
                InternalName = "CZ - maximální balík na adresu (do 31,5kg)",
                PublicName = "PPL - maximální balík na adresu (CZ)",
                PublicDescription = "Doručení velkého balíku na adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 4,
                MinWeight = null,
                MaxWeight = CZ_PP5_MAX_WEIGHT_KG,
                AllowedDimensionsFormula = $"MAX({{WIDTH}},{{HEIGHT}},{{LENGTH}}) <= 1.2 AND ({{WIDTH}} * {{HEIGHT}} * {{LENGTH}}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = CZ_BOX_MAX_ORDER_TOTAL,
                TargetCountryIso2 = "CZ",
                Price = 434
            },

            // 🇸🇰 SK – Oversized (≤31.5kg)
            new ()
            {
                InternalName = "SK - maximální balík na adresu (do 31,5kg)",
                PublicName = "PPL - maximální balík na adresu (SK)",
                PublicDescription = "Doručení velkého balíku na adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 4,
                MinWeight = null,
                MaxWeight = SK_PP5_MAX_WEIGHT_KG,
                AllowedDimensionsFormula = $"MAX({{WIDTH}},{{HEIGHT}},{{LENGTH}}) <= 1.2 AND ({{WIDTH}} * {{HEIGHT}} * {{LENGTH}}) <= 0.43",
                MinOrderTotal = null,
                MaxOrderTotal = SK_BOX_MAX_ORDER_TOTAL,
                TargetCountryIso2 = "SK",
                Price = 713
            }
        };

        // All eight options go to the repository in a single InsertAsync call with the whole list.
        await _shippingOptionRepository.InsertAsync(options);
    }
}
