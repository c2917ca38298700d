namespace Fendalia.Nop.Shipping.Presentation.Models;

/// <summary>
/// Jeden soubor v hromadném exportu – bytes, MIME typ a název souboru.
/// </summary>
public sealed class BulkFileResult
{
    /// <summary>
    /// Holds the whole file in memory.
    /// </summary>
    public required byte[] Bytes { get; init; }
    public required string ContentType { get; init; }
    public required string FileName { get; init; }
}
