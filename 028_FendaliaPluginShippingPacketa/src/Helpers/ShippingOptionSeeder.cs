/*
 * Fills an empty shipping option table with a fixed set of eight Packeta shipping options.
 * SeedAsync first checks the repository for any existing row and inserts nothing if one exists.
 * Otherwise it builds the whole list in memory and inserts it in one call. The options cover the
 * CZ and SK target countries, both pickup point and address delivery, and a standard and a bulky
 * tier. The two tiers differ in weight limit, dimension formula, ordering and price.
 */
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Nop.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Fendalia.Plugin.Shipping.Packeta.Helpers;

/// <summary>
/// Holds only the repository and keeps no state between calls, so SeedAsync can be called
/// repeatedly and acts only while the table is empty.
/// </summary>
public class ShippingOptionSeeder
{
    /// <summary>
    /// Repository of PacketaShippingOption rows, used both for the emptiness check and for the bulk
    /// insert.
    /// </summary>
    private readonly IRepository<PacketaShippingOption> _shippingOptionRepository;

    public ShippingOptionSeeder(IRepository<PacketaShippingOption> shippingOptionRepository)
    {
        _shippingOptionRepository = shippingOptionRepository;
    }

    /// <summary>
    /// Fields the initializers leave unset keep their defaults: MinWeight and MinOrderTotal stay
    /// null, IgnoreWeightInWidget and AlwaysShow stay false, and the address options also get
    /// RequireDropoffCapability false.
    /// </summary>
    public async Task SeedAsync()
    {
        // These are the weight limits of the standard tier, matching the "do 5 kg" in its names,
        // and of the bulky tier, matching "do 15 kg".
        const int maxWeightA = 5;
        const int maxWeightB = 15;
        // This is the shared MaxOrderTotal for all eight options, and the int constant converts
        // implicitly to the decimal? property.
        const int maxOrderTotal = 200000;

        // Any existing row, even a single disabled one, stops seeding entirely, so missing
        // defaults are not refilled and reruns add no duplicates.
        if (await _shippingOptionRepository.Table.AnyAsync())
            return;

        // Standard options get DisplayOrder and SortOrder 1 and bulky options get 2, so sorting
        // ascending by either field lists the standard tier first.
        var seedOptions = new List<PacketaShippingOption>
        {
            // --- STANDARD (A / 0.7m) ---
            new PacketaShippingOption
            {
                // ShippingDimensionHelper.EvaluateFormula checks the formula below after putting
                // the package dimensions in place, written with dots as in the literals. For 0.5,
                // 0.4 and 0.3, every side is within 0.7 and the sum of 1.2 meets the cap, so the
                // package passes. For 0.5, 0.5 and 0.3, the sum of 1.3 fails here but passes the
                // bulky tier's 1.2 side and 1.5 sum limits. A malformed formula makes the
                // evaluation return false.
                InternalName = "CZ - standardní zásilka (do 5 kg)",
                PublicName = "Zásilkovna - osobní odběr (CZ)",
                PublicDescription = "Doprava na výdejní místo.",
                Enabled = true,
                PickupPoint = true,
                RequireDropoffCapability = false,
                DisplayOrder = 1,
                SortOrder = 1,
                MaxWeight = maxWeightA,
                AllowedDimensionsFormula = "{WIDTH} <= 0.7 AND {HEIGHT} <= 0.7 AND {LENGTH} <= 0.7 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.2",
                MaxOrderTotal = maxOrderTotal,
                TargetCountryIso2 = "CZ",
                Price = 64.00M
            },
            new PacketaShippingOption
            {
                InternalName = "SK - standardní zásilka (do 5 kg)",
                PublicName = "Zásilkovna - osobní odběr (SK)",
                PublicDescription = "Doprava na výdejní místo.",
                Enabled = true,
                PickupPoint = true,
                RequireDropoffCapability = false,
                DisplayOrder = 1,
                SortOrder = 1,
                MaxWeight = maxWeightA,
                AllowedDimensionsFormula = "{WIDTH} <= 0.7 AND {HEIGHT} <= 0.7 AND {LENGTH} <= 0.7 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.2",
                MaxOrderTotal = maxOrderTotal,
                TargetCountryIso2 = "SK",
                Price = 75.00M
            },
            new PacketaShippingOption
            {
                InternalName = "CZ - zásilka domů (do 5 kg)",
                PublicName = "Zásilkovna - balík na adresu (CZ)",
                PublicDescription = "Zásilka bude doručena na uvedenou adresu službou Zásilkovna.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 1,
                SortOrder = 1,
                MaxWeight = maxWeightA,
                AllowedDimensionsFormula = "{WIDTH} <= 0.7 AND {HEIGHT} <= 0.7 AND {LENGTH} <= 0.7 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.2",
                MaxOrderTotal = maxOrderTotal,
                TargetCountryIso2 = "CZ",
                Price = 89.00M
            },
            new PacketaShippingOption
            {
                InternalName = "SK - zásilka na adresu (do 5 kg)",
                PublicName = "Zásilkovna - balík na adresu (SK)",
                PublicDescription = "Zásilka bude doručena na uvedenou adresu službou Zásilkovna.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 1,
                SortOrder = 1,
                MaxWeight = maxWeightA,
                AllowedDimensionsFormula = "{WIDTH} <= 0.7 AND {HEIGHT} <= 0.7 AND {LENGTH} <= 0.7 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.2",
                MaxOrderTotal = maxOrderTotal,
                TargetCountryIso2 = "SK",
                Price = 125.00M
            },

            // --- BULKY (B / 1.2m) ---
            new PacketaShippingOption
            {
                InternalName = "CZ - nadměrná zásilka (do 15 kg)",
                PublicName = "Zásilkovna - nadměrný balík - osobní odběr (CZ)",
                PublicDescription = "Doprava na výdejní místo.",
                Enabled = true,
                PickupPoint = true,
                RequireDropoffCapability = false,
                DisplayOrder = 2,
                SortOrder = 2,
                MaxWeight = maxWeightB,
                AllowedDimensionsFormula = "{WIDTH} <= 1.2 AND {HEIGHT} <= 1.2 AND {LENGTH} <= 1.2 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.5",
                MaxOrderTotal = maxOrderTotal,
                TargetCountryIso2 = "CZ",
                Price = 120.00M
            },
            new PacketaShippingOption
            {
                InternalName = "CZ - nadměrná zásilka domů (do 15 kg)",
                PublicName = "Zásilkovna - nadměrný balík na adresu (CZ)",
                PublicDescription = "Zásilka bude doručena na uvedenou adresu službou Zásilkovna.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 2,
                SortOrder = 2,
                MaxWeight = maxWeightB,
                AllowedDimensionsFormula = "{WIDTH} <= 1.2 AND {HEIGHT} <= 1.2 AND {LENGTH} <= 1.2 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.5",
                MaxOrderTotal = maxOrderTotal,
                TargetCountryIso2 = "CZ",
                Price = 130.00M
            },
            new PacketaShippingOption
            {
                InternalName = "SK - nadměrná zásilka (do 15 kg)",
                PublicName = "Zásilkovna - nadměrný balík - osobní odběr (SK)",
                PublicDescription = "Doprava na výdejní místo.",
                Enabled = true,
                PickupPoint = true,
                RequireDropoffCapability = false,
                DisplayOrder = 2,
                SortOrder = 2,
                MaxWeight = maxWeightB,
                AllowedDimensionsFormula = "{WIDTH} <= 1.2 AND {HEIGHT} <= 1.2 AND {LENGTH} <= 1.2 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.5",
                MaxOrderTotal = maxOrderTotal,
                TargetCountryIso2 = "SK",
                Price = 140.00M
            },
            new PacketaShippingOption
            {
                InternalName = "SK - nadměrná zásilka na adresu (do 15 kg)",
                PublicName = "Zásilkovna - nadměrný balík na adresu (SK)",
                PublicDescription = "Zásilka bude doručena na uvedenou adresu službou Zásilkovna.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 2,
                SortOrder = 2,
                MaxWeight = maxWeightB,
                AllowedDimensionsFormula = "{WIDTH} <= 1.2 AND {HEIGHT} <= 1.2 AND {LENGTH} <= 1.2 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.5",
                MaxOrderTotal = maxOrderTotal,
                TargetCountryIso2 = "SK",
                Price = 180.00M
            }
        };

        // Inserts the whole list in one repository call. Within each country and tier, address
        // delivery is priced above pickup, for example 64.00 against 89.00 for the CZ standard
        // tier.
        await _shippingOptionRepository.InsertAsync(seedOptions);
    }
}
