/*
 * Selects how the checkout widget is shown; the page-rendering consumer writes its number into the
 * page.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Models.Enums;

public enum CheckoutWidgetMode
{
    Text = 0,
    TextWithIcon = 1,
}
