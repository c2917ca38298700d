/*
 * Holder for package length, width and height; units depend on the caller.
 */
namespace Fendalia.Plugin.Shipping.Geis.Helpers;

public class PackageDimensions
{
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
}
