namespace Fendalia.Plugin.Shipping.PPL.Services.Helpers;

public static class ShippingOptionSelectionHelper
{
    /// <summary>
    /// Zvlášť pro pickup a zvlášť pro ostatní varianty vybere ty s nejnižší max. váhou, do které se celková hmotnost vejde;
    /// pokud taková není, vrátí varianty bez omezení váhy.
    /// </summary>
    /// <typeparam name="T">Typ varianty.</typeparam>
    /// <param name="matchingOptions">Všechny varianty vyhovující vzdálenosti a službě.</param>
    /// <param name="totalWeight">Celková hmotnost.</param>
    /// <param name="isPickupPredicate">Predikát, zda jde o pickup.</param>
    /// <param name="maxWeightSelector">Max. váha prvku; null = bez omezení.</param>
    public static List<T> SelectTightestPerType<T>(
        IEnumerable<T> matchingOptions,
        decimal totalWeight,
        Func<T, bool> isPickupPredicate,
        Func<T, decimal?> maxWeightSelector)
    {
        if (matchingOptions == null)
            return [];

        var all = matchingOptions.ToList();
        if (all.Count == 0)
            return [];

        var result = new List<T>();

        // The predicate runs twice per item, once for each partition, so it must be side-effect
        // free and give the same answer both times.
        var pickups = all.Where(isPickupPredicate).ToList();
        var notPickups = all.Where(x => !isPickupPredicate(x)).ToList();

        // Pickup options come before non-pickup ones in the result; an empty group contributes
        // nothing.
        var selectedPickup = SelectTightest(pickups, totalWeight, maxWeightSelector);
        if (selectedPickup.Count > 0)
            result.AddRange(selectedPickup);

        var selectedNonPickup = SelectTightest(notPickups, totalWeight, maxWeightSelector);
        if (selectedNonPickup.Count > 0)
            result.AddRange(selectedNonPickup);

        return result;
    }

    private static List<T> SelectTightest<T>(List<T> options, decimal totalWeight, Func<T, decimal?> maxWeightSelector)
    {
        if (options == null || options.Count == 0)
            return [];

        // Kandidáti: mají váhové omezení a aktuální váha se do něj vejde
        var withMax = options.Select(x => new { Item = x, Max = maxWeightSelector(x) }).Where(x => x.Max != null && totalWeight <= x.Max).ToList();

        if (withMax.Count > 0)
        {
            // Example: limits 5, 10 and 30 with weight 7 leave 10 and 30, so only the 10 options
            // are returned, all of them if several share it.
            var minMax = withMax.Min(x => x.Max!.Value);
            return withMax.Where(x => x.Max == minMax).Select(x => x.Item).ToList();
        }

        // Žádný kandidát s váhou: vracíme položky bez omezení
        var withoutMax = options.Where(x => maxWeightSelector(x) == null).ToList();
        // Unlimited options are used only when no limited option fits, so a fitting limit always
        // wins over no limit.
        if (withoutMax.Count > 0)
            return withoutMax;

        // Všechny s váhou, ale žádná nevyhovuje aktuální (prázdný seznam)
        return [];
    }
}
