/*
 * Outcome of a label print: a success flag, a fallback flag and the label bytes.
 */
namespace Fendalia.Plugin.Shipping.Geis.Models;

public class PrintLabelResult
{
    public bool Success { get; set; }
    public bool FallbackToDefaultPackagingSlip { get; set; }
    public byte[] LabelBytes { get; set; } = [];
}
