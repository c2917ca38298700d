/*
 * Turns the LabelFormat enum into a localized dropdown list and into the label format strings sent
 * to the Packeta API.
 */
using Fendalia.Plugin.Shipping.Packeta.Models.Enums;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.Packeta.Helpers;

/// <summary>
/// Helper for LabelFormat enum
/// </summary>
public static class LabelFormatHelper
{
    public static async Task<List<SelectListItem>> GetSelectListAsync(LabelFormat selected, ILocalizationService localizationService)
    {
        var result = new List<SelectListItem>();
        // Each enum value gets one item. Its Text comes from the resource
        // Plugins.Shipping.Packeta.LabelFormat.{name} and falls back to the enum name when that is
        // empty, while Value is always the enum name, so a posted choice maps back by name.
        foreach (LabelFormat format in Enum.GetValues(typeof(LabelFormat)))
        {
            var localizedResource = $"Plugins.Shipping.Packeta.LabelFormat.{format}";
            var text = await localizationService.GetResourceAsync(localizedResource);
            result.Add(new SelectListItem
            {
                Text = string.IsNullOrEmpty(text) ? format.ToString() : text,
                Value = format.ToString(),
                Selected = format == selected
            });
        }

        return result;
    }

    /// <summary>
    /// For example, A7_A4 yields "A7 on A4", and any value not listed falls back to "A6 on A6".
    /// </summary>
    public static string ToPacketaApiString(this LabelFormat format)
    {
        // Mapujeme na hodnoty Enumu definované v Packeta API
        return format switch
        {
            LabelFormat.A6_A6 => "A6 on A6",
            LabelFormat.A7_A7 => "A7 on A7",
            LabelFormat.A6_A4 => "A6 on A4",
            LabelFormat.A7_A4 => "A7 on A4",
            LabelFormat.A8_A4 => "A8 on A4",
            LabelFormat.A8_A8 => "A8 on A8",
            _ => "A6 on A6" // Výchozí
        };
    }
}
