/*
 * Estimates one box for a set of cart items and checks it against an administrator-written
 * formula. CalculatePackageDimensionsAsync works out the box, with configured defaults used
 * whenever item data is incomplete. EvaluateFormula substitutes the box's dimensions into a
 * boolean expression. ToMillimeters and ToMeters convert between the two units without changing
 * the shape.
 */
using Nop.Core.Domain.Catalog;
using Nop.Services.Shipping;
using System.Globalization;
using System.Data;
using Nop.Services.Localization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Helpers;

public static class ShippingDimensionHelper
{
    public static PackageDimensions CalculatePackageDimensionsAsync(
        IList<GetShippingOptionRequest.PackageItem> items,
        decimal defaultLength,
        decimal defaultWidth,
        decimal defaultHeight)
    {
        // Any non-positive default becomes 0.1, so the fallback box never has a zero or negative
        // side.
        PackageDimensions Defaults(decimal dL, decimal dW, decimal dH) =>
            new()
            {
                Length = dL > 0 ? dL : 0.1m,
                Width = dW > 0 ? dW : 0.1m,
                Height = dH > 0 ? dH : 0.1m
            };

        if (items == null || items.Count == 0)
            return Defaults(defaultLength, defaultWidth, defaultHeight);

        foreach (var item in items)
        {
            var product = item?.Product;
            // A single item without a product, or with any non-positive dimension, makes the whole
            // request use the defaults rather than a partial estimate.
            if (product is null || product.Length <= 0 || product.Width <= 0 || product.Height <= 0)
                return Defaults(defaultLength, defaultWidth, defaultHeight);
        }

        decimal totalVolumeM3 = 0m;
        decimal totalWidthM = 0m;
        decimal totalHeightM = 0m;
        int totalUnits = 0;

        foreach (var item in items)
        {
            var product = item!.Product;
            var quantity = item.GetQuantity();

            // Each quantity multiplies both the volume and the summed sides, so the later averages
            // are weighted by the number of units.
            totalVolumeM3 += product.Length * product.Width * product.Height * quantity;
            totalWidthM += product.Width * quantity;
            totalHeightM += product.Height * quantity;
            totalUnits += quantity;
        }

        // This catches zero total quantity as well, which also keeps the divisions below from
        // dividing by zero.
        if (totalVolumeM3 <= 0m || totalUnits <= 0)
            return Defaults(defaultLength, defaultWidth, defaultHeight);

        var avgWidth = totalWidthM / totalUnits;
        var avgHeight = totalHeightM / totalUnits;
        // The length is the one that makes the box's volume equal to the summed volume. For
        // example, two units of 0.2×0.1×0.1 give volume 0.004, average width 0.1 and average
        // height 0.1, so the length is 0.004/(0.1×0.1) = 0.4.
        var calcLength = (avgWidth > 0 && avgHeight > 0) ? totalVolumeM3 / (avgWidth * avgHeight) : defaultLength;

        // Falling back to defaultLength can still give a non-positive value, so 0.1 is the last
        // resort.
        if (calcLength <= 0)
            calcLength = defaultLength > 0 ? defaultLength : 0.1m;

        return new PackageDimensions
        {
            Length = calcLength,
            Width = avgWidth,
            Height = avgHeight
        };
    }

    public static bool EvaluateFormula(string formula, PackageDimensions dimensions)
    {
        // An empty formula means the option has no dimension limits.
        if (string.IsNullOrWhiteSpace(formula))
            return true;

        try
        {
            // Values are written with invariant culture so that decimals use a dot. For example,
            // "{WIDTH} <= 0.5" with width 0.3 becomes "0.3 <= 0.5".
            var expression = formula
                .Replace("{WIDTH}", dimensions.Width.ToString(CultureInfo.InvariantCulture))
                .Replace("{HEIGHT}", dimensions.Height.ToString(CultureInfo.InvariantCulture))
                .Replace("{LENGTH}", dimensions.Length.ToString(CultureInfo.InvariantCulture));

            var table = new DataTable();
            // DataTable.Compute evaluates the text as a data-column expression. Any syntax error,
            // or any result that is not boolean, lands in the catch and rejects the option.
            var result = table.Compute(expression, string.Empty);
            return Convert.ToBoolean(result);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Converts PackageDimensions (meters) to millimeters, rounding to nearest integer.
    /// </summary>
    public static PackageDimensions ToMillimeters(PackageDimensions dimensions)
    {
        if (dimensions == null)
            return new PackageDimensions { Length = 0m, Width = 0m, Height = 0m };

        // Math.Round defaults to rounding to even, so 0.0005 m becomes 0 mm and 0.0015 m becomes 2
        // mm. The int cast keeps whole millimetres only.
        return new PackageDimensions
        {
            Length = (int)Math.Round(dimensions.Length * 1000m),
            Width = (int)Math.Round(dimensions.Width * 1000m),
            Height = (int)Math.Round(dimensions.Height * 1000m)
        };
    }

    /// <summary>
    /// Converts PackageDimensions (millimeters) to meters.
    /// </summary>
    public static PackageDimensions ToMeters(PackageDimensions dimensions)
    {
        if (dimensions == null)
            return new PackageDimensions { Length = 0m, Width = 0m, Height = 0m };

        return new PackageDimensions
        {
            Length = dimensions.Length / 1000m,
            Width = dimensions.Width / 1000m,
            Height = dimensions.Height / 1000m
        };
    }
}

public class PackageDimensions
{
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
}
