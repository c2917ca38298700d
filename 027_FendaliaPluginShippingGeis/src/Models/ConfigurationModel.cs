using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Shipping.Geis.Models;

/// <summary>
/// Settings form of the configuration page; dimensions in metres.
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    public bool ShippingEnabled { get; set; }
    public string? ApiUrl { get; set; }
    public string? ClientCode { get; set; }
    public string? ClientPassword { get; set; }
    public int DefaultWeight { get; set; }
    public decimal DefaultHeight { get; set; }
    public decimal DefaultLength { get; set; }
    public decimal DefaultWidth { get; set; }
}
