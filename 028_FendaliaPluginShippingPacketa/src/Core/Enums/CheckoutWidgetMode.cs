/*
 * Two checkout display choices: text only, or text with an icon.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Core.Enums;

public enum CheckoutWidgetMode
{
    Text = 0,
    TextWithIcon = 1
}
