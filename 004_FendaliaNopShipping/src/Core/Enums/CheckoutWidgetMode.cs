namespace Fendalia.Nop.Shipping.Core.Enums
{
    /// <summary>
    /// Checkout widget display style shared by Fendalia shipping plugins.
    /// </summary>
    public enum CheckoutWidgetMode
    {
        /// <summary>
        /// Text-only label without icon (default).
        /// </summary>
        Text = 0,

        /// <summary>
        /// Text with carrier icon.
        /// </summary>
        TextWithIcon = 1
    }
}
