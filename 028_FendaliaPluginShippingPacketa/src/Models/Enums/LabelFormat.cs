/*
 * Label format choices. Each Display name is a localization resource key, and the numeric values
 * are explicit, so they stay the same if members are reordered.
 */
using System.ComponentModel.DataAnnotations;

namespace Fendalia.Plugin.Shipping.Packeta.Models.Enums;

public enum LabelFormat
{
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A6_A6")]
    A6_A6 = 0,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A7_A7")]
    A7_A7 = 1,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A6_A4")]
    A6_A4 = 2,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A7_A4")]
    A7_A4 = 3,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A8_A4")]
    A8_A4 = 4,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A8_A8")]
    A8_A8 = 5
}
