/*
 * Estimates a package's size from the products in a shipping request and checks it against an
 * option's size formula. CalculatePackageDimensionsAsync uses the configured defaults whenever any
 * product lacks a dimension; otherwise it averages width and height over all pieces and derives a
 * length that keeps the total volume. EvaluateFormula substitutes those dimensions into a text
 * expression and evaluates it, and ToMillimeters and ToMeters scale by 1000 in either direction.
 */
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.Geis.Helpers;

public static class ShippingDimensionHelper
{
    public static async Task<PackageDimensions> CalculatePackageDimensionsAsync(
        IList<GetShippingOptionRequest.PackageItem> items,
        decimal defaultLength,
        decimal defaultWidth,
        decimal defaultHeight)
    {
        // No items means nothing to measure, so the defaults are used; DefaultDims also replaces
        // any non-positive default with 0.1.
        if (items == null || items.Count == 0) return DefaultDims(defaultLength, defaultWidth, defaultHeight);

        // KRITICKÉ: pokud KTERÝKOLIV produkt v objednávce nemá vyplněné rozměry (L/W/H = 0),
        // vrať defaultní rozměry z nastavení. Pokud chybí rozměry jen u některých produktů,
        // nemůžeme spolehlivě spočítat celkové rozměry zásilky, takže radši defaultní.
        foreach (var item in items)
        {
            var product = item?.Product; // PackageItem -> Product 
            if (product == null ||
                product.Length <= 0 ||
                product.Width <= 0 ||
                product.Height <= 0)
            {
                return DefaultDims(defaultLength, defaultWidth, defaultHeight);
            }
        }

        /* 1) celkový objem a rozměry jednotlivých kusů */
        decimal totalVolume = 0;
        decimal totalWidth = 0, totalHeight = 0;
        var totalQuantity = 0;

        // Every piece counts once per unit of quantity, so the width and height sums are weighted
        // by quantity and later divided by the total piece count.
        foreach (var item in items)
        {
            var product  = item.Product; 
            var qty      = item.GetQuantity();          // PackageItem -> (Product, ShoppingCartItem?, int? quantity) 

            totalVolume += product.Length * product.Width * product.Height * qty;
            totalWidth  += product.Width * qty;
            totalHeight += product.Height * qty;
            totalQuantity += qty;
        }

        // Guards the divisions below against zero or negative totals.
        if (totalVolume <= 0 || totalQuantity <= 0)
            return DefaultDims(defaultLength, defaultWidth, defaultHeight);

        var avgWidth  = totalWidth  / totalQuantity;
        var avgHeight = totalHeight / totalQuantity;

        // Length is chosen so that length × average width × average height equals the total
        // volume, e.g. one 2×1×1 product with quantity 2 gives volume 4, average width and height
        // 1, and length 4.
        var avgLength = avgWidth > 0 && avgHeight > 0
            ? totalVolume / (avgWidth * avgHeight)
            : defaultLength;

        // A non-positive value here comes from the default taken above; it is replaced by 0.1 so
        // the length stays positive.
        if (avgLength <= 0)
            avgLength = defaultLength > 0 ? defaultLength : 0.1m;

        return new PackageDimensions
        {
            Length = avgLength,
            Width  = avgWidth,
            Height = avgHeight
        };
    }
   
    /// <summary>
    /// An empty formula places no size limit and passes. Otherwise {WIDTH}, {HEIGHT} and {LENGTH}
    /// become invariant-culture numbers, each MAX(...) becomes its largest argument, and the rest
    /// is evaluated as a boolean; any parse or evaluation failure returns false and rejects the
    /// package.
    /// </summary>
    public static bool EvaluateFormula(string formula, PackageDimensions dimensions)
    {
        if (string.IsNullOrWhiteSpace(formula))
            return true;

        try
        {
            // Nejprve dosadíme rozměry, pak nahradíme MAX(...)
            formula = formula.Replace("{WIDTH}", dimensions.Width.ToString(CultureInfo.InvariantCulture))
                .Replace("{HEIGHT}", dimensions.Height.ToString(CultureInfo.InvariantCulture))
                .Replace("{LENGTH}", dimensions.Length.ToString(CultureInfo.InvariantCulture));

            // Example: "MAX({WIDTH},{HEIGHT}) <= 1.2" with width 0.5 and height 0.8 becomes
            // "MAX(0.5,0.8) <= 1.2", then "0.8 <= 1.2", which is true. The argument list ends at
            // the first closing parenthesis.
            formula = Regex.Replace(formula, @"MAX\(([^)]+)\)", match =>
            {
                var values = match.Groups[1].Value
                    .Split(',')
                    .Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture));
                return values.Max().ToString(CultureInfo.InvariantCulture);
            });

            var dataTable = new DataTable();
            var result = dataTable.Compute(formula, string.Empty);

            return Convert.ToBoolean(result);
        }
        catch
        {
            return false;
        }
    }
    
    // Convert dimension to millimeters
    public static PackageDimensions ToMillimeters(PackageDimensions dimensions)
    {
        // A null input yields all-zero dimensions instead of throwing; ToMeters does the same.
        if (dimensions == null)
        {
            return new PackageDimensions
            {
                Length = 0,
                Width = 0,
                Height = 0
            };
        }

        // Values are multiplied by 1000 and rounded to whole numbers, e.g. 0.1234 becomes 123.4
        // and then 123.
        return new PackageDimensions
        {
            Length = (int) Math.Round(dimensions.Length * 1000),
            Width = (int) Math.Round(dimensions.Width * 1000),
            Height = (int) Math.Round(dimensions.Height * 1000)
        };
    }
    
    public static PackageDimensions ToMeters(PackageDimensions dimensions)
    {
        if (dimensions == null)
        {
            return new PackageDimensions
            {
                Length = 0,
                Width = 0,
                Height = 0
            };
        }

        // Plain division by 1000 without rounding, so 1234 becomes 1.234.
        return new PackageDimensions
        {
            Length = dimensions.Length / 1000,
            Width = dimensions.Width / 1000,
            Height = dimensions.Height / 1000
        };
    }
    
    // Pomocná metoda, která vrací defaultní rozměry z nastavení (bez ohledu na skutečnou velikost).
    internal static PackageDimensions DefaultDims(decimal dL, decimal dW, decimal dH) => new()
    {
        Length = dL > 0 ? dL : 0.1m,
        Width  = dW > 0 ? dW : 0.1m,
        Height = dH > 0 ? dH : 0.1m
    };
}
