/*
 * Fills an empty DPD shipping option table with four default Czech options: two pickup-point and
 * two home-delivery options that differ by weight limit and price. SeedAsync does nothing if any
 * option already exists, so configured options are never added to or overwritten. It inserts all
 * four options in one repository call.
 */
using Nop.Data;
using Nop.Services.Localization;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fendalia.Plugin.Shipping.DPD.Services.Helpers
{
    public class ShippingOptionSeeder
    {
        private readonly IRepository<DPDShippingOption> _shippingOptionRepository;

        public ShippingOptionSeeder(
            IRepository<DPDShippingOption> shippingOptionRepository)
        {
            _shippingOptionRepository = shippingOptionRepository;
        }

        public async Task SeedAsync()
        {
            // The weight limits and the order-total cap are shared across the options; the fourth
            // option sets its own 31.5 limit inline.
            const int BOX_20KG = 20;
            const int BOX_5KG = 5;
            const int MAX_ORDER_TOTAL = 20000;

            // The check is for any row, not for these particular options, so deleting some seeded
            // options does not bring them back while at least one option remains.
            var exists = await _shippingOptionRepository.Table.AnyAsync();
            if (exists)
                return;

            // Each formula is read by ShippingDimensionHelper.EvaluateFormula. Pickup points allow
            // a longest side up to 1.0 and length plus twice width and height up to 2.5; home
            // delivery allows 1.75 and 3.0. A 1.2 x 0.3 x 0.3 box fails pickup on its longest side
            // but passes home delivery with a sum of 2.4.
            var options = new List<DPDShippingOption>
            {
                new() 
                {
                    // The first two options share a PublicName and formula and differ only in
                    // MaxWeight, Price and DisplayOrder, so a lookup by public name returns just
                    // one of them.
                    InternalName = "Česko - výdejní místa (do 5kg)",
                    PublicName = "DPD - výdejní místa (CZ)",
                    PublicDescription = "Doručení na výdejní místo.",
                    Enabled = true,
                    PickupPoint = true,
                    AllowBoxDelivery= true,
                    DisplayOrder = 1,
                    MinWeight = null,
                    MaxWeight = BOX_5KG,
                    AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 1.0 AND (2*{WIDTH} + 2*{HEIGHT} + {LENGTH}) <= 2.5",
                    MinOrderTotal = null,
                    MaxOrderTotal = MAX_ORDER_TOTAL,
                    TargetCountryIso2 = "CZ",
                    Price = 72
                },
                new()
                {
                    InternalName = "Česko - výdejní místa (do 20kg)",
                    PublicName = "DPD - výdejní místa (CZ)",
                    PublicDescription = "Doručení na výdejní místo.",
                    Enabled = true,
                    PickupPoint = true,
                    AllowBoxDelivery= true,
                    DisplayOrder = 2,
                    MinWeight = null,
                    MaxWeight = BOX_20KG,
                    AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 1.0 AND (2*{WIDTH} + 2*{HEIGHT} + {LENGTH}) <= 2.5",
                    MinOrderTotal = null,
                    MaxOrderTotal = MAX_ORDER_TOTAL,
                    TargetCountryIso2 = "CZ",
                    Price = 125
                },
                new() 
                {
                    InternalName = "Česko - balík na adresu (do 5kg)",
                    PublicName = "DPD - balík na adresu (CZ)",
                    PublicDescription = "Doručení balíku na uvedenou adresu.",
                    Enabled = true,
                    PickupPoint = false,
                    DisplayOrder = 3,
                    MinWeight = null,
                    MaxWeight = BOX_5KG,
                    AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 1.75 AND (2*{WIDTH} + 2*{HEIGHT} + {LENGTH}) <= 3.0",
                    MinOrderTotal = null,
                    MaxOrderTotal = MAX_ORDER_TOTAL,
                    TargetCountryIso2 = "CZ",
                    Price = 230
                },
                new()
                {
                    InternalName = "Česko - maximální balík na adresu (do 31,5kg)",
                    PublicName = "DPD - maximální balík na adresu (CZ)",
                    PublicDescription = "Doručení velkého balíku na uvedenou adresu.",
                    Enabled = true,
                    PickupPoint = false,
                    DisplayOrder = 4,
                    MinWeight = null,
                    MaxWeight = 31.5M,
                    AllowedDimensionsFormula = "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 1.75 AND (2*{WIDTH} + 2*{HEIGHT} + {LENGTH}) <= 3.0",
                    MinOrderTotal = null,
                    MaxOrderTotal = MAX_ORDER_TOTAL,
                    TargetCountryIso2 = "CZ",
                    Price = 410
                }
            };

            // Inserts the whole list through the repository's collection overload.
            await _shippingOptionRepository.InsertAsync(options);
        }
    }
}
