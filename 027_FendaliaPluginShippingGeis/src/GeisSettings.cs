using Nop.Core.Configuration;

namespace Fendalia.Plugin.Shipping.Geis;

/// <summary>
/// Connection to the Geis G-Service and the package defaults used where products lack their own
/// weight or dimensions (dimensions in metres).
/// </summary>
public class GeisSettings : ISettings
{
    public bool ShippingEnabled { get; set; }
    public string ApiUrl { get; set; } = string.Empty;
    public string ClientCode { get; set; } = string.Empty;
    public string ClientPassword { get; set; } = string.Empty;
    public int DefaultWeight { get; set; }
    public decimal DefaultHeight { get; set; }
    public decimal DefaultLength { get; set; }
    public decimal DefaultWidth { get; set; }
}
