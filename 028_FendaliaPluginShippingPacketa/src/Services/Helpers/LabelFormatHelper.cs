/*
 * Turns the LabelFormat enum into localized dropdown items, and into the label format strings
 * passed to the Packeta API.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Localization;
using Nop.Services.Shipping;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Helpers;

public static class LabelFormatHelper
{
    public static async Task<List<SelectListItem>> GetSelectListAsync(LabelFormat selected, ILocalizationService localizationService)
    {
        var list = new List<SelectListItem>();
        foreach (var format in Enum.GetValues(typeof(LabelFormat)))
        {
            // The key is built from the enum member name, so A6_A4 gives
            // Plugins.Shipping.Packeta.LabelFormat.A6_A4. If that resource comes back empty, the
            // name itself is shown.
            var resourceKey = $"Plugins.Shipping.Packeta.LabelFormat.{format}";
            var text = await localizationService.GetResourceAsync(resourceKey);
            list.Add(new SelectListItem
            {
                Text = string.IsNullOrEmpty(text) ? format.ToString() : text,
                Value = format.ToString(),
                Selected = format.Equals(selected)
            });
        }
        return list;
    }

    /// <summary>
    /// These strings are what the Packeta API receives. Any value not listed falls back to "A6 on
    /// A6", the same as A6_A6.
    /// </summary>
    public static string ToPacketaApiString(this LabelFormat format) => format switch
    {
        LabelFormat.A6_A6 => "A6 on A6",
        LabelFormat.A7_A7 => "A7 on A7",
        LabelFormat.A6_A4 => "A6 on A4",
        LabelFormat.A7_A4 => "A7 on A4",
        LabelFormat.A8_A4 => "A8 on A4",
        LabelFormat.A8_A8 => "A8 on A8",
        _ => "A6 on A6",
    };
}
