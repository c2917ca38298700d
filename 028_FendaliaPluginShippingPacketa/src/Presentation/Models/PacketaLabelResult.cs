/*
 * Init-only result of producing a label: a status, with optional PDF bytes and a file name, or an
 * error message.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Models;

public sealed class PacketaLabelResult
{
    public PacketaLabelStatus Status { get; init; }

    public byte[]? PdfBytes { get; init; }

    public string? FileName { get; init; }

    public string? ErrorMessage { get; init; }
}
