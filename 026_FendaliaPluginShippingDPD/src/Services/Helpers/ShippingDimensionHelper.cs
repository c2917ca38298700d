/*
 * Estimates one box for a cart's items and tests it against an option's dimension formula.
 * CalculatePackageDimensionsAsync merges the item sizes into a single box. The box has
 * quantity-weighted average width and height, and a length that keeps the total volume; it falls
 * back to the caller's defaults when any item lacks usable sizes. EvaluateFormula puts that box
 * into a text formula, evaluates it as a boolean and treats any failure as not allowed.
 * ToMillimeters and ToMeters scale a box by 1000 in either direction.
 */
using Nop.Core.Domain.Catalog;
using Nop.Services.Shipping;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fendalia.Plugin.Shipping.DPD.Services.Helpers
{
    public class PackageDimensions
    {
        public decimal Length { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
    }

    public static class ShippingDimensionHelper
    {
        public static PackageDimensions CalculatePackageDimensionsAsync(IList<GetShippingOptionRequest.PackageItem> items, decimal defaultLength, decimal defaultWidth, decimal defaultHeight)
        {
            // Each default of zero or below becomes 0.1, so the fallback box never has a side of
            // zero or below.
            static PackageDimensions Defaults(decimal dL, decimal dW, decimal dH)
            {
                return new PackageDimensions
                {
                    Length = dL > 0 ? dL : 0.1m,
                    Width = dW > 0 ? dW : 0.1m,
                    Height = dH > 0 ? dH : 0.1m
                };
            }

            if (items == null || items.Count == 0)
                return Defaults(defaultLength, defaultWidth, defaultHeight);

            foreach (var item in items)
            {
                var prod = item?.Product;
                // A single item with no product or with a side of zero or below makes the whole
                // estimate use the defaults, rather than skipping that item.
                if (prod == null || prod.Length <= 0 || prod.Width <= 0 || prod.Height <= 0)
                    return Defaults(defaultLength, defaultWidth, defaultHeight);
            }

            decimal totalVolume = 0m;         
            decimal totalWidthWeighted = 0m;   
            decimal totalHeightWeighted = 0m;  
            int totalQty = 0;

            foreach (var item in items)
            {
                var prod = item.Product;
                int qty = item.GetQuantity();

                totalVolume += prod.Length * prod.Width * prod.Height * qty;
                totalWidthWeighted += prod.Width * qty;
                totalHeightWeighted += prod.Height * qty;
                totalQty += qty;
            }

            if (totalVolume <= 0m || totalQty <= 0)
                return Defaults(defaultLength, defaultWidth, defaultHeight);

            // average widths/heights weighted by quantity
            decimal avgWidth = totalWidthWeighted / totalQty;
            decimal avgHeight = totalHeightWeighted / totalQty;

            // Length is the volume divided by the average cross-section: three units of 0.4 x 0.3
            // x 0.2 give volume 0.072, width 0.3, height 0.2 and length 1.2, as if stacked end to
            // end.
            decimal length = (avgWidth > 0 && avgHeight > 0) ? (totalVolume / (avgWidth * avgHeight)) : defaultLength;
            if (length <= 0m) length = defaultLength > 0 ? defaultLength : 0.1m;

            return new PackageDimensions
            {
                Length = length,
                Width = avgWidth,
                Height = avgHeight
            };
        }

        public static bool EvaluateFormula(string formula, PackageDimensions dimensions)
        {
            if (string.IsNullOrWhiteSpace(formula))
                return true; // No formula = always allowed

            try
            {
                // Replace variables
                var replaced = formula
                    .Replace("{WIDTH}", dimensions.Width.ToString(CultureInfo.InvariantCulture))
                    .Replace("{HEIGHT}", dimensions.Height.ToString(CultureInfo.InvariantCulture))
                    .Replace("{LENGTH}", dimensions.Length.ToString(CultureInfo.InvariantCulture));

                // MAX(...) replacement
                replaced = Regex.Replace(replaced, @"MAX\(([^)]+)\)", match =>
                {
                    // The pattern stops at the first closing parenthesis, so MAX arguments must be
                    // plain numbers, which is why the placeholders are substituted first.
                    var args = match.Groups[1].Value.Split(',');
                    return args.Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).Max()
                        .ToString(CultureInfo.InvariantCulture);
                });

                // Evaluate boolean expression
                var dataTable = new DataTable();
                // DataTable.Compute evaluates the comparison and AND syntax used by the seeded
                // formulas. With width 0.3, height 0.2 and length 0.5, MAX gives 0.5 <= 1.0 and
                // the sum 1.5 <= 2.5, so the result is true.
                var result = dataTable.Compute(replaced, string.Empty);

                return Convert.ToBoolean(result);
            }
            catch
            {
                return false; // Safe fail: if formula is invalid, exclude shipping option
            }
        }
        public static PackageDimensions ToMillimeters(PackageDimensions dimensions)
        {
            if (dimensions == null)
                return new PackageDimensions { Length = 0, Width = 0, Height = 0 };

            // Values are rounded to whole numbers with Math.Round's default midpoint-to-even rule,
            // so 0.1234 becomes 123.
            return new PackageDimensions
            {
                Length = (int)Math.Round(dimensions.Length * 1000m),
                Width = (int)Math.Round(dimensions.Width * 1000m),
                Height = (int)Math.Round(dimensions.Height * 1000m)
            };
        }
        public static PackageDimensions ToMeters(PackageDimensions dimensions)
        {
            if (dimensions == null)
                return new PackageDimensions { Length = 0, Width = 0, Height = 0 };

            // Plain decimal division with no rounding; a null box gives zeros, as in
            // ToMillimeters.
            return new PackageDimensions
            {
                Length = dimensions.Length / 1000m,
                Width = dimensions.Width / 1000m,
                Height = dimensions.Height / 1000m
            };
        }

    }
}
