/*
 * Builds the warehouse cutoff attribute key: one per store for positive scopes, otherwise the
 * shared global key.
 */
namespace Fendalia.Plugin.Widgets.ShippingDeadline.Services.Helpers;

public static class WarehouseKeyHelper
{
    public static string GetWarehouseDeadlineKey(int storeScope) =>
        storeScope > 0
            ? $"ShippingDeadline.DeadlineTime.Store-{storeScope}"
            : "ShippingDeadline.DeadlineTime.Global";
}
