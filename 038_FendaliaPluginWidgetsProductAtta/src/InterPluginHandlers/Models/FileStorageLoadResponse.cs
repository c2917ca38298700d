/*
 * Carries a file-load outcome: a success flag, provider and object key, the loaded bytes, or an
 * error message.
 */
namespace Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Models;
public class FileStorageLoadResponse
{
    public bool Success { get; set; }
    public string? Provider { get; set; }
    public string? ObjectKey { get; set; }
    public byte[]? BinaryData { get; set; }
    public string? ErrorMessage { get; set; }
}
