/*
 * Label formats offered for printing; each Display name holds a resource-key string rather than
 * caption text.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using System.ComponentModel.DataAnnotations;

public enum LabelFormat
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed even if members are reordered.
    /// </summary>
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A6_A6")] A6_A6 = 0,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A7_A7")] A7_A7 = 1,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A6_A4")] A6_A4 = 2,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A7_A4")] A7_A4 = 3,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A8_A4")] A8_A4 = 4,
    [Display(Name = "Plugins.Shipping.Packeta.LabelFormat.A8_A8")] A8_A8 = 5
}
