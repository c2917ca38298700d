/*
 * Reports a label request's outcome, missing configuration, and the label bytes.
 */
namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;

public sealed class PPLLabelResult
{
    public bool Success { get; init; }
    public bool MissingConfiguration { get; init; }
    public byte[]? LabelBytes { get; init; }
}
