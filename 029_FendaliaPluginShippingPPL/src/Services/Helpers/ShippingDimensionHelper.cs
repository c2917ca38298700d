/*
 * Turns cart items into one package size and tests that size against per-option formulas.
 * CalculatePackageDimensionsAsync builds a single box: its width and height are quantity-weighted
 * averages, and its length is stretched so the box keeps the cart's total volume. EvaluateFormula
 * puts those numbers into a text rule and evaluates it with DataTable.Compute. ToMillimeters and
 * ToMeters rescale a PackageDimensions by 1000 in either direction.
 */
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Nop.Core.Domain.Catalog;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.PPL.Services.Helpers;

/// <summary>
/// Calculates aggregated package dimensions for multiple cart items.
/// </summary>
public static class ShippingDimensionHelper
{
    /// <summary>
    /// Computes Length/Width/Height for a cart request from the total volume and the average item width and height.
    /// </summary>
    public static PackageDimensions CalculatePackageDimensionsAsync(
        IList<GetShippingOptionRequest.PackageItem> items,
        decimal defaultLength, decimal defaultWidth, decimal defaultHeight)
    {
        // Non-positive defaults are replaced by 0.1 on each axis, so every fallback box has
        // positive sides.
        PackageDimensions Defaults(decimal dL, decimal dW, decimal dH) => new PackageDimensions
        {
            Length = dL > 0 ? dL : 0.1m,
            Width = dW > 0 ? dW : 0.1m,
            Height = dH > 0 ? dH : 0.1m
        };

        if (items == null || items.Count == 0)
        {
            return Defaults(defaultLength, defaultWidth, defaultHeight);
        }

        // Bail out early if any product lacks full dimensions
        foreach (var item in items)
        {
            var product = item?.Product;
            // A single null or incompletely sized product makes the whole cart use the defaults,
            // even if every other item has full sizes.
            if (product == null || product.Length <= 0 || product.Width <= 0 || product.Height <= 0)
            {
                return Defaults(defaultLength, defaultWidth, defaultHeight);
            }
        }

        decimal totalVolume = 0m;
        decimal sumWidth = 0m;
        decimal sumHeight = 0m;
        int totalQty = 0;

        foreach (var item in items)
        {
            var product = item.Product!;
            var qty = item.GetQuantity();
            // Worked example: item A 0.2×0.1×0.3 with quantity 2 and item B 0.4×0.3×0.1 with
            // quantity 1 give volume 0.024, width sum 0.5, height sum 0.7 and quantity 3.
            totalVolume += product.Length * product.Width * product.Height * qty;
            sumWidth += product.Width * qty;
            sumHeight += product.Height * qty;
            totalQty += qty;
        }

        // This check also keeps the divisions below from dividing by a zero quantity total.
        if (totalVolume <= 0 || totalQty <= 0)
        {
            return Defaults(defaultLength, defaultWidth, defaultHeight);
        }

        var width = sumWidth / totalQty;
        var height = sumHeight / totalQty;
        // Length is chosen so that length × width × height equals the summed volume. Continuing
        // the example, width 0.1667 and height 0.2333 give length 0.024 / 0.0389 ≈ 0.617.
        var length = (width > 0 && height > 0) ? totalVolume / (width * height) : defaultLength;
        // Unlike the Defaults helper, only length gets a fallback here; width and height are
        // returned as averaged.
        if (length <= 0) length = defaultLength > 0 ? defaultLength : 0.1m;

        return new PackageDimensions { Length = length, Width = width, Height = height };
    }

    /// <summary>
    /// Evaluates a formula like "MAX({WIDTH},{HEIGHT},{LENGTH}) <= 0.6 AND ({WIDTH} * {HEIGHT} * {LENGTH}) <= 0.11".
    /// </summary>
    public static bool EvaluateFormula(string? formula, PackageDimensions dimensions)
    {
        // An empty or blank formula sets no limit, so any size passes.
        if (string.IsNullOrWhiteSpace(formula))
        {
            return true;
        }

        try
        {
            // Invariant culture writes the decimal point as '.'. A ',' would be split as an extra
            // argument by the MAX parsing below and would not parse as a number in the expression.
            var expr = formula
                .Replace("{WIDTH}", dimensions.Width.ToString(CultureInfo.InvariantCulture))
                .Replace("{HEIGHT}", dimensions.Height.ToString(CultureInfo.InvariantCulture))
                .Replace("{LENGTH}", dimensions.Length.ToString(CultureInfo.InvariantCulture));

            // Replace MAX(a,b,c) with its evaluated value
            expr = Regex.Replace(expr, @"MAX\(([^)]+)\)", match =>
            {
                // Each MAX(...) is reduced to a single literal before evaluation. The pattern
                // stops at the first ')', so arguments that contain their own parentheses break
                // the match.
                var valuesStr = match.Groups[1].Value;
                var values = valuesStr.Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture));
                return values.Max().ToString(CultureInfo.InvariantCulture);
            });

            var dt = new DataTable();
            // For width 0.3, height 0.2 and length 0.5, the sample rule becomes "0.5 <= 0.6 AND
            // (0.3 * 0.2 * 0.5) <= 0.11", which evaluates to true.
            var result = dt.Compute(expr, string.Empty);

            return Convert.ToBoolean(result);
        }
        catch
        {
            // Any parse or evaluation error, including a malformed formula, returns false instead
            // of throwing.
            return false;
        }
    }

    /// <summary>
    /// Converts dimensions from meters to millimeters (for SOAP API requests).
    /// </summary>
    public static PackageDimensions ToMillimeters(PackageDimensions dimensions)
    {
        // A null input yields an all-zero box instead of an exception.
        if (dimensions == null)
        {
            return new PackageDimensions { Length = 0, Width = 0, Height = 0 };
        }

        // Math.Round on decimal rounds midpoints to even before the int cast: 0.1234 m becomes
        // 123, and 0.0125 m (12.5) becomes 12. A value beyond int range throws OverflowException.
        return new PackageDimensions
        {
            Length = (int)Math.Round(dimensions.Length * 1000),
            Width = (int)Math.Round(dimensions.Width * 1000),
            Height = (int)Math.Round(dimensions.Height * 1000)
        };
    }

    /// <summary>
    /// Converts dimensions from millimeters to meters (from SOAP API response).
    /// </summary>
    public static PackageDimensions ToMeters(PackageDimensions dimensions)
    {
        if (dimensions == null)
        {
            return new PackageDimensions { Length = 0, Width = 0, Height = 0 };
        }

        // No rounding happens here, so 123 mm becomes exactly 0.123 m. A round trip through
        // ToMillimeters loses only sub-millimetre precision.
        return new PackageDimensions
        {
            Length = dimensions.Length / 1000m,
            Width = dimensions.Width / 1000m,
            Height = dimensions.Height / 1000m
        };
    }
}

/// <summary>
/// Represents package dimensions in meters.
/// </summary>
public class PackageDimensions
{
    /// <summary>
    /// The same type carries millimetres after ToMillimeters, so the unit depends on which
    /// conversion produced the instance.
    /// </summary>
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
}
