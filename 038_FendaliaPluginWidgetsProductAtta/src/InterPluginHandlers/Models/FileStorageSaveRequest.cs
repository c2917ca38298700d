/*
 * Carries one file to be saved for a product: an external identifier, the name, extension, raw
 * bytes and an optional description.
 */
namespace Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Models;

public class FileStorageSaveRequest
{
    public int ProductId { get; set; }
    public string ExternalId { get; set; } = string.Empty;
    public string FileName { get; set; } = null!;
    public byte[] BinaryData { get; set; } = Array.Empty<byte>();
    public string FileExtension { get; set; } = null!;
    public string? Description { get; set; }
}
