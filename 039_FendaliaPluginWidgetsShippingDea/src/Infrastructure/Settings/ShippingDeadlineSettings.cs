/*
 * Keeps the plugin's default shipping deadline as a stored platform setting.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure.Settings;

public class ShippingDeadlineSettings : ISettings
{
    public DateTime DefaultDeadline { get; set; }
}
