using System;
using System.Collections.Generic;
using System.Linq;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Helpers;

/// <summary>
/// Obslu zuje pole Id v request bulk celku tak, aby po normalizaci
/// zustavaly pouze validni a unikatni hodnoty.
/// </summary>
public static class IdsHelper
{
    /// <summary>
    /// Odstrani nulove, zaporne a opakovane hodnoty pole Id.
    /// </summary>
    public static List<int> Normalize(IEnumerable<int> ids)
    {
        // A null sequence yields an empty list rather than throwing. Distinct keeps the first
        // occurrence order, so [3, 0, 3, -1, 5] becomes [3, 5].
        return (ids ?? Enumerable.Empty<int>())
            .Where(x => x > 0)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Prida jako chybe ta Id, která nebyla nalezena pri lookup operaci.
    /// </summary>
    public static void AddMissingIds(IEnumerable<int> requestedIds, HashSet<int> foundIds, Action<int> addMissingResult)
    {
        foreach (var id in requestedIds)
        {
            // Each requested id is reported once per occurrence, so duplicates in requestedIds
            // produce repeated missing results unless normalized first.
            if (!foundIds.Contains(id))
                addMissingResult(id);
        }
    }
}
