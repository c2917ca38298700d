/*
 * Fills the Packeta shipping option table with a fixed set of eight default options, but only when
 * the table has no rows. SeedAsync builds the whole list in memory and writes it with a single
 * InsertAsync call on the injected repository. The options form a grid of Czech and Slovak
 * targets, pickup-point and home delivery, and a standard and an oversize tier. Within a tier, the
 * options share a weight limit, a dimension formula and an order total cap.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Nop.Data;
using System.Threading.Tasks;
using System.Collections.Generic;
using Nop.Services.Logging;
using Microsoft.Extensions.Logging;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Helpers;
/// <summary>
/// Keeps no state besides the repository, so every SeedAsync call reads the table again before
/// deciding whether to write.
/// </summary>
public class ShippingOptionSeeder {
    private readonly IRepository<PacketaShippingOption> _shippingOptionRepository;

    public ShippingOptionSeeder(IRepository<PacketaShippingOption> shippingOptionRepository
        ) {
        _shippingOptionRepository = shippingOptionRepository;
    }

    public async Task SeedAsync() {
        // These are the standard-tier limits. All four standard options share them, so editing a
        // value here changes the CZ and SK pickup and home options together.
        var PacketaMaxWeight = 5;
        // Used as MaxOrderTotal for all eight options, including the oversize tier.
        var PacketaMaxPrice = 200000;
       

        // Weight limit for the four oversize options, three times the standard limit of 5.
        var SP_MaxWeight = 15;

        // The check is all-or-nothing. A single existing row, even an edited or disabled option,
        // skips the whole seed. Missing defaults are therefore never topped up, and repeated calls
        // never add duplicates.
        if(await _shippingOptionRepository.Table.AnyAsync()) return;

        // There are eight options: CZ and SK, each with pickup-point and home delivery, in a
        // standard tier and an oversize tier. DisplayOrder and SortOrder are both 1 for the four
        // standard options and both 2 for the four oversize ones, so options tie within a tier and
        // differ only between tiers. RequireDropoffCapability is set to false only on the
        // pickup-point options; the home-delivery options leave it at the property's default. In
        // each CZ/SK pair the SK price is higher, for example 64 against 75 for standard pickup.
        var options = new List<PacketaShippingOption> {
            new PacketaShippingOption {
                     // The dimension formula is stored as text with {WIDTH}, {HEIGHT} and {LENGTH}
                     // placeholders, so nothing here evaluates it. Read as written, a 0.5 × 0.4 ×
                     // 0.3 parcel passes the standard rule, because each side is at most 0.7 and
                     // the sum is exactly 1.2. A 0.5 × 0.5 × 0.3 parcel sums to 1.3, so it fails
                     // the standard rule. It still fits the oversize rule, where each side may be
                     // up to 1.2 and the sum up to 1.5.
                     InternalName           = "CZ - standardní zásilka (do 5 kg)",
                     PublicName             = "Zásilkovna - osobní odběr (CZ)",
                     PublicDescription      = "Doprava na výdejní místo.",
                     Enabled                = true,
                     PickupPoint            = true,
                     RequireDropoffCapability=false,
                     DisplayOrder           = 1,
                     SortOrder              = 1,
                     MaxWeight              = PacketaMaxWeight,
                     AllowedDimensionsFormula = "{WIDTH} <= 0.7 AND {HEIGHT} <= 0.7 AND {LENGTH} <= 0.7 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.2",
                     MaxOrderTotal          = PacketaMaxPrice,
                     TargetCountryIso2      = "CZ",
                     Price                  = 64,
                },
                new PacketaShippingOption {
                     InternalName           = "SK - standardní zásilka (do 5 kg)",
                     PublicName             = "Zásilkovna - osobní odběr (SK)",
                     PublicDescription      = "Doprava na výdejní místo.",
                     Enabled                = true,
                     PickupPoint            = true,
                     RequireDropoffCapability=false,
                     DisplayOrder           = 1,
                     SortOrder              = 1,
                     MaxWeight              = PacketaMaxWeight,
                     AllowedDimensionsFormula = "{WIDTH} <= 0.7 AND {HEIGHT} <= 0.7 AND {LENGTH} <= 0.7 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.2",
                     MaxOrderTotal          = PacketaMaxPrice,
                     TargetCountryIso2      = "SK",
                     Price                  = 75,
                },
                new PacketaShippingOption {
                    InternalName            = "CZ - zásilka domů (do 5 kg)",
                    PublicName              = "Zásilkovna - balík na adresu (CZ)",
                    PublicDescription       = "Zásilka bude doručena na uvedenou adresu službou Zásilkovna.",
                    Enabled                 = true,
                    PickupPoint             = false,
                    DisplayOrder            = 1,
                    SortOrder               = 1,
                    MaxWeight               = PacketaMaxWeight,
                    AllowedDimensionsFormula= "{WIDTH} <= 0.7 AND {HEIGHT} <= 0.7 AND {LENGTH} <= 0.7 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.2",
                    MaxOrderTotal           = PacketaMaxPrice,
                    TargetCountryIso2       = "CZ",
                    Price                   = 89,
                },
                new PacketaShippingOption {
                    InternalName            = "SK - zásilka na adresu (do 5 kg)",
                    PublicName              = "Zásilkovna - balík na adresu (SK)",
                    PublicDescription       = "Zásilka bude doručena na uvedenou adresu službou Zásilkovna.",
                    Enabled                 = true,
                    PickupPoint             = false,
                    DisplayOrder            = 1,
                    SortOrder               = 1,
                    MaxWeight               = PacketaMaxWeight,
                    AllowedDimensionsFormula= "{WIDTH} <= 0.7 AND {HEIGHT} <= 0.7 AND {LENGTH} <= 0.7 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.2",
                    MaxOrderTotal           = PacketaMaxPrice,
                    TargetCountryIso2       = "SK",
                    Price                   = 125,
                },
                new PacketaShippingOption {
                    InternalName            = "CZ - nadměrná zásilka (do 15 kg)",
                    PublicName              = "Zásilkovna - nadměrný balík - osobní odběr (CZ)",
                    PublicDescription       = "Doprava na výdejní místo.",
                    Enabled                 = true,
                    PickupPoint             = true,
                    RequireDropoffCapability=false,
                    DisplayOrder            = 2,
                    SortOrder               = 2,
                    MaxWeight               = SP_MaxWeight,
                    AllowedDimensionsFormula="{WIDTH} <= 1.2 AND {HEIGHT} <= 1.2 AND {LENGTH} <= 1.2 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.5",
                    MaxOrderTotal           = PacketaMaxPrice,
                    TargetCountryIso2       = "CZ",
                    Price                   = 120,
                },
                 new PacketaShippingOption {
                    InternalName            = "CZ - nadměrná zásilka domů (do 15 kg)",
                    PublicName              = "Zásilkovna - nadměrný balík na adresu (CZ)",
                    PublicDescription       = "Zásilka bude doručena na uvedenou adresu službou Zásilkovna.",
                    Enabled                 = true,
                    PickupPoint             = false,
                    DisplayOrder            = 2,
                    SortOrder               = 2,
                    MaxWeight               = SP_MaxWeight,
                    AllowedDimensionsFormula= "{WIDTH} <= 1.2 AND {HEIGHT} <= 1.2 AND {LENGTH} <= 1.2 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.5",
                    MaxOrderTotal           = PacketaMaxPrice,
                    TargetCountryIso2       = "CZ",
                    Price                   = 130,
                },
                new PacketaShippingOption {
                    InternalName            = "SK - nadměrná zásilka (do 15 kg)",
                    PublicName              = "Zásilkovna - nadměrný balík - osobní odběr (SK)",
                    PublicDescription       = "Doprava na výdejní místo.",
                    Enabled                 = true,
                    PickupPoint             = true,
                    RequireDropoffCapability=false,
                    DisplayOrder            = 2,
                    SortOrder               = 2,
                    MaxWeight               = SP_MaxWeight,
                    AllowedDimensionsFormula="{WIDTH} <= 1.2 AND {HEIGHT} <= 1.2 AND {LENGTH} <= 1.2 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.5",
                    MaxOrderTotal           = PacketaMaxPrice,
                    TargetCountryIso2       = "SK",
                    Price                   = 140,
                },
                new PacketaShippingOption {
                    InternalName            = "SK - nadměrná zásilka na adresu (do 15 kg)",
                    PublicName              = "Zásilkovna - nadměrný balík na adresu (SK)",
                    PublicDescription       = "Zásilka bude doručena na uvedenou adresu službou Zásilkovna.",
                    Enabled                 = true,
                    PickupPoint             = false,
                    DisplayOrder            = 2,
                    SortOrder               = 2,
                    MaxWeight               = SP_MaxWeight,
                    AllowedDimensionsFormula= "{WIDTH} <= 1.2 AND {HEIGHT} <= 1.2 AND {LENGTH} <= 1.2 AND ({WIDTH} + {HEIGHT} + {LENGTH}) <= 1.5",
                    MaxOrderTotal           = PacketaMaxPrice,
                    TargetCountryIso2       = "SK",
                    Price                   = 180,
                },
            };

        // The whole list is written in this one call. Before this point the method touches the
        // database only through the emptiness check.
        await _shippingOptionRepository.InsertAsync(options, true);
    }
}
