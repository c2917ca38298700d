/*
 * Reports a save's outcome: whether it succeeded, whether the file went to external storage, the
 * provider, the object key and any error text.
 */
namespace Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Models;

public class FileStorageSaveResponse
{
    public bool Success { get; set; }
    public bool StoredExternally { get; set; }
    public string? Provider { get; set; }
    public string? ObjectKey { get; set; }
    public string? ErrorMessage { get; set; }
}
