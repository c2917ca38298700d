using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.Packeta.Helpers;

/// <summary>
/// Výpočty rozměrů balíku:
/// - Rozměry balíku (D, Š, V) z položek košíku
/// - Posouzení vhodnosti dopravní metody podle formule rozměrů
/// </summary>
public static class ShippingDimensionHelper
{
    /// <summary>
    /// Vypočítá rozměry balíku pro všechny položky (průměrná šířka a výška, délka dopočítaná z celkového objemu)
    /// </summary>
    public static PackageDimensions CalculatePackageDimensionsAsync(IList<GetShippingOptionRequest.PackageItem> items, decimal defaultLength, decimal defaultWidth, decimal defaultHeight)
    {
        // Defaults guard clause function
        PackageDimensions Defaults(decimal dL, decimal dW, decimal dH) => new()
        {
            Length = dL > 0 ? dL : 0.1M,
            Width = dW > 0 ? dW : 0.1M,
            Height = dH > 0 ? dH : 0.1M
        };

        // Without items, the configured defaults are used; any default that is zero or negative
        // becomes 0.1.
        if (items == null || !items.Any())
        {
            return Defaults(defaultLength, defaultWidth, defaultHeight);
        }

        // Explicitní kontrola "produkt od produktu", zda má validní velikost
        foreach (var i in items)
        {
            var product = i?.Product;
            // A single item without a product or with a non-positive dimension makes the whole
            // package fall back to defaults.
            if (product == null || product.Length <= 0 || product.Width <= 0 || product.Height <= 0)
            {
                return Defaults(defaultLength, defaultWidth, defaultHeight);
            }
        }

        // Součet objemu a rozměrů
        decimal totalVolumeCm3 = 0;
        decimal totalWidth = 0;
        decimal totalHeight = 0;
        int totalQty = 0;

        foreach (var item in items)
        {
            var product = item.Product;
            int q = item.GetQuantity();

            // Volume sums each item's box times its quantity. Width and height are averaged per
            // unit below.
            totalVolumeCm3 += (product.Length * product.Width * product.Height) * q;
            totalWidth += product.Width * q;
            totalHeight += product.Height * q;
            totalQty += q;
        }

        // Reached when quantities are zero or negative.
        if (totalVolumeCm3 <= 0 || totalQty <= 0)
        {
            return Defaults(defaultLength, defaultWidth, defaultHeight);
        }

        decimal avgWidth = totalWidth / totalQty;
        decimal avgHeight = totalHeight / totalQty;

        // Length is derived so that the volume is preserved. Two units of 0.2×0.1×0.1 give a
        // volume of 0.004, avg W 0.1, avg H 0.1, so the length is 0.4.
        decimal calcLength = (avgWidth > 0 && avgHeight > 0) ? (totalVolumeCm3 / (avgWidth * avgHeight)) : defaultLength;

        // Ochrana před nulovou nebo zápornou délkou
        if (calcLength <= 0)
        {
            // Same 0.1 floor as the defaults.
            calcLength = defaultLength > 0 ? defaultLength : 0.1M;
        }

        return new PackageDimensions
        {
            Length = calcLength,
            Width = avgWidth,
            Height = avgHeight
        };
    }

    /// <summary>
    /// Vyhodnotí formuli povolených rozměrů (např. "{WIDTH} + {HEIGHT} &lt;= {LENGTH}").
    /// Formule se vyhodnocuje pomocí DataTable.Compute s čísly v InvariantCulture.
    /// </summary>
    public static bool EvaluateFormula(string formula, PackageDimensions dimensions)
    {
        // An empty formula places no limit on dimensions.
        if (string.IsNullOrWhiteSpace(formula))
        {
            return true; // Bez formule není omezení
        }

        try
        {
            // Dosazení rozměrů v invariantní kultuře
            var expression = formula
                .Replace("{WIDTH}", dimensions.Width.ToString(CultureInfo.InvariantCulture))
                .Replace("{HEIGHT}", dimensions.Height.ToString(CultureInfo.InvariantCulture))
                .Replace("{LENGTH}", dimensions.Length.ToString(CultureInfo.InvariantCulture));

            var dt = new DataTable();
            // DataTable.Compute parses the comparison expression; AND/OR and <= are supported, and
            // the values are inserted as invariant decimals, for example "0.3 <= 0.7".
            var result = dt.Compute(expression, string.Empty);

            // Eval Boolean (např 10 + 5 <= 30 -> True)
            return Convert.ToBoolean(result);
        }
        catch
        {
            // Syntax errors or non-boolean results reject the option rather than allowing it.
            return false; // Chyba vyhodnocení -> metoda není vhodná
        }
    }

    /// <summary>
    /// Převod z metrů na celé milimetry
    /// </summary>
    public static PackageDimensions ToMillimeters(PackageDimensions dimensions)
    {
        // Null input yields all-zero dimensions.
        if (dimensions == null) return new PackageDimensions();
        
        return new PackageDimensions
        {
            Length = (int)Math.Round(dimensions.Length * 1000),
            Width = (int)Math.Round(dimensions.Width * 1000),
            Height = (int)Math.Round(dimensions.Height * 1000)
        };
    }

    /// <summary>
    /// Převod z milimetrů na metry
    /// </summary>
    public static PackageDimensions ToMeters(PackageDimensions dimensions)
    {
        if (dimensions == null) return new PackageDimensions();
        
        return new PackageDimensions
        {
            Length = dimensions.Length / 1000,
            Width = dimensions.Width / 1000,
            Height = dimensions.Height / 1000
        };
    }
}

public class PackageDimensions
{
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
}
