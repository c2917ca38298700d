/*
 * Fills the Geis shipping option table with three Czech delivery options when it is empty. The
 * options split weight into adjacent bands, 30–50, 50–80 and 80–500, share an order-total cap of
 * 200000 and price all four zones, so each is offered in every zone.
 */
using Fendalia.Plugin.Shipping.Geis.Domain;
using Nop.Data;

namespace Fendalia.Plugin.Shipping.Geis.Helpers;

public class ShippingOptionSeeder
{
    private readonly IRepository<GeisShippingOption> _shippingOptionRepository;

    public ShippingOptionSeeder(
        IRepository<GeisShippingOption> shippingOptionRepository)
    {
        _shippingOptionRepository = shippingOptionRepository;
    }

    /// <summary>
    /// Any existing row, whatever its content, makes the method return without inserting, so
    /// removed defaults return only once the table is emptied.
    /// </summary>
    public async Task SeedAsync()
    {
        // Guard pattern:
        // Prevents duplicating default shipping
        // options when plugin restarts or re-enables
        const int MIN_50KG = 50;
        // MIN_1_2PALET is both the upper weight limit of the second option and the lower limit of
        // the first, and MIN_50KG plays the same role between the second and third, keeping the
        // bands contiguous.
        const int MIN_1_2PALET = 80;
        const int MAX_1_2PALET = 500;
        const int ORDER_TOTAL_MAX = 200000;
        
        if (await _shippingOptionRepository.Table.AnyAsync())
            return;

        var seededOptions = new List<GeisShippingOption>
        {
            new GeisShippingOption
            {
                // The empty AllowedDimensionsFormula means no size check, since an empty formula
                // passes evaluation, and a null MinOrderTotal sets no lower order-total limit.
                InternalName = "Geis ČR - paleta",
                PublicName = "Geis ČR - paleta",
                PublicDescription = "Doručení balíku na uvedenou adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 1,

                MinWeight = MIN_1_2PALET,
                MaxWeight = MAX_1_2PALET,

                AllowedDimensionsFormula = "",

                MinOrderTotal = null,
                MaxOrderTotal = ORDER_TOTAL_MAX,

                TargetCountryIso2 = "CZ",

                Zone1Price = 2589m,
                Zone2Price = 3016m,
                Zone3Price = 3350m,
                Zone4Price = 3848m,
            },
            
            new GeisShippingOption
            {
                InternalName = "Geis ČR - 1/2 paleta",
                PublicName = "Geis ČR - 1/2 paleta",
                PublicDescription = "Doručení balíku na uvedenou adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 2,

                MinWeight = MIN_50KG,
                MaxWeight = MIN_1_2PALET,

                AllowedDimensionsFormula = "",

                MinOrderTotal = null,
                MaxOrderTotal = ORDER_TOTAL_MAX,

                TargetCountryIso2 = "CZ",

                Zone1Price = 693m,
                Zone2Price = 871m,
                Zone3Price = 967m,
                Zone4Price = 1104m,
            },

            new GeisShippingOption
            {
                InternalName = "Geis ČR - 1/2 paleta do 50 kg",
                PublicName = "Geis ČR - 1/2 paleta do 50 kg",
                PublicDescription = "Doručení balíku na uvedenou adresu.",
                Enabled = true,
                PickupPoint = false,
                DisplayOrder = 3,

                MinWeight = 30,
                MaxWeight = MIN_50KG,

                AllowedDimensionsFormula = "",

                MinOrderTotal = null,
                MaxOrderTotal = ORDER_TOTAL_MAX,

                TargetCountryIso2 = "CZ",

                Zone1Price = 488m,
                Zone2Price = 665m,
                Zone3Price = 844m,
                Zone4Price = 965m,
            }
        };


        // All three options are inserted in one repository call.
        await _shippingOptionRepository.InsertAsync(seededOptions);
    }
}
