namespace Fendalia.Plugin.Shipping.DPD.Core.Enums;

/// <summary>
/// Defines how the DPD checkout widget button is rendered.
/// </summary>
public enum CheckoutWidgetMode
{
    /// <summary>
    /// Renders the button as text only.
    /// </summary>
    Text = 0,

    /// <summary>
    /// Renders the button as text with an icon.
    /// </summary>
    TextWithIcon = 1
}
